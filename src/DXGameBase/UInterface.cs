/*
 * Loads a list of ControlText controls from a comma-separated layout file, draws them and routes
 * keyboard and mouse input to them, and offers lookups by control id. The constructor calls Load,
 * so the controls exist once the object is built. Show and Close start an opening or closing
 * effect. Timer then steps counters toward s_uiThreshold or zero and works out m_uiEffectScale and
 * m_uiEffectColour, which Draw passes to every control. Mouse hit tests scan the list from its
 * end, so later controls act as the top ones. m_focus is set by MouseDown or SetControlFocused and
 * decides which edit control InputKey and KeyUp reach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DXGameBase
{
    /// <summary>
    /// One comma-separated item of a layout line. m_type is "image", "dragable_image", "text" or
    /// "content". Image kinds keep their lowercased image name in m_text. Only "content" fills
    /// m_id, m_font and m_colour and keeps the control's own text in m_text.
    /// </summary>
    public class Extras

    {
        public string m_type;
        public System.Drawing.Rectangle m_pos;
        public string m_text;
        public string m_id;
        public string m_font;
        public string m_colour;

        public Extras(string _type, string _id, System.Drawing.Rectangle _pos, string _text, string _font, string _colour)
        {
            m_type = _type;
            m_pos = _pos;
            m_text = _text;
            m_id = _id;
            m_font = _font;
            m_colour = _colour;
        }
    }

    /// <summary>
    /// Holds one screen of controls plus the state of its opening and closing effect, its drag and
    /// its hover. All mutable state is in public fields that callers may also set directly.
    /// </summary>
    public class UInterface
    {
        /// <summary>
        /// Length in Timer ticks of the opening and closing effects; m_uiEndCount starts at this
        /// value and counts down from it.
        /// </summary>
        public const int s_uiThreshold = 30;

        /// <summary>
        /// Draw order is list order; MouseDown, MouseMove, MouseUp and HasTooltip scan from the
        /// end, so the last matching control wins.
        /// </summary>
        public List<ControlText> m_controls;
        public bool m_visible = true;
        /// <summary>
        /// While set, Draw clears each control's hover, press and tooltip timer, and MouseDown,
        /// MouseMove and HasTooltip ignore input.
        /// </summary>
        public bool m_grayed;
        /// <summary>
        /// When set, controls[0] is taken as the background: DrawBackground draws it with the
        /// background scale and Draw skips it.
        /// </summary>
        public bool m_background;
        /// <summary>
        /// Set by CloseNofade and cleared by Close; when set, the closing branch of Timer leaves
        /// the effect colour white.
        /// </summary>
        public bool m_nofade;

        /// <summary>
        /// Index into m_controls of the control that gets key input; it starts at 0 and is moved by
        /// MouseDown and SetControlFocused.
        /// </summary>
        private int m_focus;
        private string m_fileName;
        private string m_path;
        private FontManager m_fontManager;
        private TextureManager m_textureManager;
        private ColourManager m_colourManager;
        private TextsManager m_textsManager;

        /// <summary>
        /// Turns on windowbar dragging in MouseDown and MouseMove; m_oldMouseX and m_oldMouseY hold
        /// the last drag point.
        /// </summary>
        public bool m_movable;
        /// <summary>
        /// Id of the control pressed by the last MouseDown, or null; Close and CloseNofade clear
        /// it.
        /// </summary>
        public string m_controlPressed;
        public int m_oldMouseX;
        public int m_oldMouseY;

        /// <summary>
        /// Tooltip text chosen by Timer; cleared when no control is hovered or a hover ends.
        /// </summary>
        public string m_hoveredText = "";
        public System.Drawing.Point m_hoveredMouse;

        /// <summary>
        /// The opening counter rises from 0 by m_uiStep; m_uiEndCount falls from s_uiThreshold
        /// during closing.
        /// </summary>
        public int m_uiStartCount;
        public System.Drawing.Color m_uiEffectColour;
        public bool m_starting;
        public bool m_closing;
        public int m_uiEndCount = s_uiThreshold;
        public int m_uiStep = 1;
        public float m_uiEffectScale = 1;
        /// <summary>
        /// Draw passes the inverse of this flag to DrawText and applies the scale transform up
        /// front only when it is false; closing fades the colour only when it is true.
        /// </summary>
        public bool m_menuEffect;
        /// <summary>
        /// Scale applied to ordinary controls; m_sxBkg and m_syBkg are used only for the background
        /// control.
        /// </summary>
        public float m_sx;
        public float m_sy;
        public float m_sxBkg;
        public float m_syBkg;

        /// <summary>
        /// Ticks counted by Timer while visible; Show resets it to 0.
        /// </summary>
        public int m_counter;
        /// <summary>
        /// Bounds that a "thumbnailpicture1" windowbar must stay inside while it is clicked or
        /// dragged.
        /// </summary>
        public System.Drawing.Rectangle m_area;

        /// <summary>
        /// The path and file name are joined with no separator, so _path must end with one. Load's
        /// result is not checked here, so a failed load leaves whatever controls were added before
        /// the error.
        /// </summary>
        public UInterface(string _path, string _fileName, ref FontManager _fontManager,
            ref TextureManager _textureManager, ref ColourManager _colourManager, ref TextsManager _textsManager)
        {
            m_fileName = _fileName;
            m_path = _path;
            m_fontManager = _fontManager;
            m_controls = new List<ControlText>();
            m_textureManager = _textureManager;
            m_colourManager = _colourManager;
            m_textsManager = _textsManager;
            m_visible = true;

            Load();
        }
        
        /// <summary>
        /// Read by Draw on every frame, so a change takes effect on the next Draw.
        /// </summary>
        public void SetScale(float _sx, float _sy)
        {
            m_sx = _sx;
            m_sy = _sy;
        }
        public void SetBackgroundScale(float _sx, float _sy)
        {
            m_sxBkg = _sx;
            m_syBkg = _sy;
        }
        /// <summary>
        /// Starts the closing effect. Draw keeps drawing while m_closing is set, and Timer hides
        /// the screen once m_uiEndCount reaches zero.
        /// </summary>
        public void Close()
        {
            m_starting = false;
            m_closing = true;
            m_controlPressed = null;
            m_nofade = false;
        }
        /// <summary>
        /// Same as Close, but it also ungrays the screen and sets m_nofade, so the controls close
        /// by scale only and keep a white colour.
        /// </summary>
        public void CloseNofade()
        {
            m_grayed = false;
            m_starting = false;
            m_closing = true;
            m_controlPressed = null;
            m_nofade = true;
        }
        /// <summary>
        /// Restarts the opening effect from black and zero scale. m_uiEndCount is reset too, so a
        /// later Close runs its full s_uiThreshold ticks.
        /// </summary>
        public void Show()
        {
            m_uiEffectScale = 0;
            m_uiEffectColour = System.Drawing.Color.Black;
            m_starting = true;
            m_closing = false;
            m_uiStartCount = 0;
            m_uiEndCount = s_uiThreshold;
            m_visible = true;
            m_counter = 0;
        }
        /// <summary>
        /// Drops every control; m_focus keeps its old index.
        /// </summary>
        public void Reset()
        {
            m_controls.Clear();
            m_controls = new List<ControlText>();
        }
        /// <summary>
        /// Fills controls with ids name1..name10, score1..score10 and rank1..rank10 from entry i-1
        /// of the Scores arrays, so those arrays need at least 10 entries. Ranks are shown
        /// one-based: a stored rank of 0 is displayed as "1".
        /// </summary>
        public void InitScores(Scores _scores)
        {
            for (int i = 0; i < 10; i++)
            {
                foreach (ControlText c1 in m_controls)
                {
                    if (c1.m_controlID == "name" + (i + 1))
                    {
                        c1.m_text = _scores.m_names[i];
                        c1.ResetCaret();
                    }

                    if (c1.m_controlID == "score" + (i + 1))
                    {
                        c1.m_text = "" + _scores.m_scores[i];
                    }

                    if (c1.m_controlID == "rank" + (i + 1))
                    {
                        c1.m_text = "" + (_scores.m_ranks[i] + 1);
                    }
                }
            }
            
        }

        /// <summary>
        /// Writes the same line format that Load reads: the control type, then comma-separated
        /// extras, with "content" always last. It returns false when the write fails.
        /// </summary>
        public bool Save(string _path, string _fileName)
        {
            List<string> list = new List<string>();
            string text;
            foreach (ControlText c in m_controls)
            {
                // A "text" extra is written without a name because Load reads none for it. The
                // content item comes last so that its text, which may contain spaces, sits at the
                // end of the line.
                text = c.m_type;
                foreach (Extras e in c.m_extras)
                {
                    if (e.m_type == "text")
                    {
                        text += ", " + e.m_type + " " + e.m_pos.X + " " + e.m_pos.Y + " " + e.m_pos.Width + " " + e.m_pos.Height;
                    }
                    else
                    {
                        text += ", " + e.m_type + " " + e.m_pos.X + " " + e.m_pos.Y + " " + e.m_pos.Width + " " + e.m_pos.Height + " " + e.m_text;
                    }
                }

                text += ", content " +
                c.m_pos.X +
                " " +
                c.m_pos.Y +
                " " +
                c.m_pos.Width +
                " " +
                c.m_pos.Height +
                " " +
                c.m_controlID +
                " " +
                c.m_font +
                " " +
                c.m_colour +
                " " +
                c.m_text;
                
                list.Add(text);
            }
            try
            {
                // Path and file name are joined directly, the same way Load joins them.
                System.IO.File.WriteAllLines(_path + _fileName, list.ToArray());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Reads lines of the form "type, kind x y w h [name], ..., content x y w h id font colour
        /// text...". Blank lines and lines starting with '#' are skipped. Any exception stops
        /// reading, but controls added so far are kept, and the result is then false.
        /// </summary>
        public bool Load()
        {

            try
            {
                // Any I/O error, such as a missing file, jumps to the catch and returns false with
                // no controls added.
                String[] lines = System.IO.File.ReadAllLines(m_path + m_fileName);

                foreach (String l in lines)
                {
                    string line = l.Trim();
                    List<Extras> extras = new List<Extras>();
                    Extras content = null;
                    // The line is split on commas before anything else, so no field, the control
                    // text included, can hold a comma: a comma would start a new item.
                    string[] args = line.Split(',');
                    // Rectangle is a struct, so each Extras gets its own copy of r even though r
                    // is reused for every item.
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle();

                    // Comment and blank lines are checked after the split; splitting them first
                    // has no effect on the result.
                    if (line.Length == 0 || line.Substring(0, 1) == "#")
                    {
                        continue;
                    }

                    // Index 0 is the control type, so items start at 1.
                    for (int i = 1; i < args.Length; i++)
                    {
                        string arg = args[i].Trim();
                        // Split() with no arguments splits on whitespace and keeps empty entries,
                        // so fields must be separated by single spaces; a double space makes
                        // int.Parse throw and ends the load.
                        string[] ss = arg.Split();
                        // Every item needs four integers after its kind; fewer, or text that is
                        // not a number, throws and ends the load with false.
                        r.X = int.Parse(ss[1]);
                        r.Y = int.Parse(ss[2]);
                        r.Width = int.Parse(ss[3]);
                        r.Height = int.Parse(ss[4]);
                        // The item kind is case-insensitive, and a kind not listed below is
                        // skipped without error.
                        switch (ss[0].ToLower())
                        {
                            case "image":
                                extras.Add(new Extras("image", "", r, ss[5].ToLower(), "", ""));
                                break;
                            case "dragable_image":
                                extras.Add(new Extras("dragable_image", "", r, ss[5].ToLower(), "", ""));
                                break;
                            case "text":
                                extras.Add(new Extras("text", "", r, "", "", ""));
                                break;
                            case "content":
                                string fullText = "";
                                // After the message box, the read of ss[7] below throws when fewer
                                // than 8 fields exist, so the load still ends with false.
                                if (ss.Length < 8)
                                {
                                    System.Windows.Forms.MessageBox.Show("missing extras parametes in " + arg);
                                }
                                // Fields from index 8 on are joined with single spaces. For
                                // example "content 10 20 100 30 OK Arial White Press OK" gives the
                                // id "ok", font "arial", colour "white" and the text "Press OK":
                                // id, font and colour are lowercased, the text is not.
                                for (int j = 8; j < ss.Length; j++)
                                {
                                    fullText += ss[j];

                                    if (j < ss.Length - 1)
                                        fullText += " ";
                                }
                                content = new Extras("content", ss[5].ToLower(), r, fullText, ss[6].ToLower(), ss[7].ToLower());
                                break;
                        }

                    }

                    // The control type is case-insensitive. A known type with no content item
                    // dereferences a null content, which throws and stops the load. An unknown
                    // type adds nothing. Only "edit" passes true for the flag before extras.
                    switch (args[0].ToLower())
                    {
                        case "background":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "background", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "irregularbackground":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "irregularbackground", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "text":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "text", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "edit":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "edit", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, true, extras));
                            break;
                        case "button":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "button", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "checkbox":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "checkbox", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "slider":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "slider", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "image":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "image", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "opaqueimage":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "opaqueimage", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "windowbar":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "windowbar", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "progress":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "progress", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                        case "animation":
                            m_controls.Add(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
                            "animation", content.m_id, content.m_text, content.m_pos,
                            content.m_font, content.m_colour, false, extras));
                            break;
                    }

                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The control is appended, so it draws last and is hit-tested first.
        /// </summary>
        public void AddControl(ControlText _c)
        {
            m_controls.Add(_c);
        }

        /// <summary>
        /// A hidden screen is still drawn while closing, so the closing effect stays visible until
        /// Timer clears m_closing.
        /// </summary>
        public void Draw(TempGraphics _g)
        {
            if (!m_visible && !m_closing)
                return;
            if (m_background)
                DrawBackground(_g);
            // Clearing the tooltip text here keeps a grayed screen from showing a tooltip left
            // over from before.
            if (m_grayed)
                m_hoveredText = "";
            if (!m_menuEffect)
                _g.TransformScaleDX(m_sx, m_sy, 1);
            for (int i = 0; i < m_controls.Count; i++)
            {
                ControlText c = m_controls[i];
                // The background was already drawn by DrawBackground with its own scale.
                if (i == 0 && m_background)
                    continue;
                if (m_grayed)
                {
                    c.m_tooltip = 0;
                    c.m_pressed = false;
                    c.m_hovered = false;
                }
                if (m_closing)
                {
                    c.m_pressed = false;
                    c.m_focused = false;
                }

                c.DrawText(_g, m_grayed, m_uiEffectColour, m_sx, m_sy, !m_menuEffect, m_uiEffectScale, false, m_starting);

                // Sets the transform back to the control scale after each control, so every
                // control starts from the same scale.
                _g.TransformScaleDX(m_sx, m_sy, 1);
            }
        }

        /// <summary>
        /// Draws only controls[0], with the background scale and true for the flag before
        /// m_starting. It then sets the control scale again for the controls that follow.
        /// </summary>
        private void DrawBackground(TempGraphics _g)
        {
            if (!m_visible && !m_closing)
                return;
            for (int i = 0; i < m_controls.Count; i++)
            {
                ControlText c = m_controls[i];
                if (i == 0 && m_background)
                {
                    c.DrawText(_g, m_grayed, m_uiEffectColour, m_sxBkg, m_syBkg, !m_menuEffect, m_uiEffectScale, true, m_starting);
                    _g.TransformScaleDX(m_sx, m_sy, 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Only the control at index m_focus can match, and only if it is an edit control, so at
        /// most one control receives the key.
        /// </summary>
        public void InputKey(System.Windows.Forms.Keys _e, char _keyCharacter)
        {
            if (!m_visible)
                return;
            foreach (ControlText c in m_controls)
            {
                if (m_controls.IndexOf(c) == m_focus)
                {
                    if (c.m_edit && c.InputKey(_e, _keyCharacter))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as InputKey: only an edit control at index m_focus gets the key release.
        /// </summary>
        public void KeyUp(System.Windows.Forms.KeyEventArgs _e)
        {
            if (!m_visible)
                return;
            foreach (ControlText c in m_controls)
            {
                if (m_controls.IndexOf(c) == m_focus && c.m_edit && c.KeyUp(_e))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs in two phases. While movable, the topmost hit button or windowbar is checked first,
        /// and a windowbar hit starts a drag and returns. After that, the topmost interactive
        /// control under the point takes the focus.
        /// </summary>
        public void MouseDown(int _x, int _y)
        {
            if (!m_visible || m_grayed)
                return;
            if (m_movable)
                for (int i = m_controls.Count - 1; i >= 0; i--)

                {
                    ControlText c = m_controls[i];
                    // break leaves only this loop, so the general scan below still runs after a
                    // button hit.
                    if (c.m_type == "button" && c.MouseDown(_x, _y))
                    {
                        break;
                    }
                    if (c.m_type == "windowbar" && c.MouseDown(_x, _y))
                    {
                        // A click on this windowbar outside m_area is refused and starts no drag.
                        if (c.m_controlID == "thumbnailpicture1" && !m_area.Contains(_x, _y))
                        {
                            m_controlPressed = null;
                            return;
                        }
                        // Saves the start point of the drag; MouseMove moves the controls by the
                        // change from this point.
                        m_oldMouseX = _x;
                        m_oldMouseY = _y;
                        m_focus = m_controls.IndexOf(c);
                        c.m_focused = true;
                        m_controlPressed = null;
                        if (c.m_pressed)
                        {
                            m_controlPressed = c.m_controlID;
                        }
                        return;
                    }
                }

            // Display-only types are skipped, so clicks on them fall through to the controls
            // beneath.
            for (int i = m_controls.Count - 1; i >= 0; i--)
            {
                ControlText c = m_controls[i];
                if (c.m_type == "image" || c.m_type == "text" || c.m_type == "background" ||
                    c.m_type == "opaqueimage" || c.m_type == "irregularbackground")
                {
                    continue;
                }
                if (c.MouseDown(_x, _y))
                {
                    m_focus = m_controls.IndexOf(c);
                    // Focus and blink are cleared on every control, so only the one that was hit
                    // stays focused.
                    foreach (ControlText c1 in m_controls)
                    {
                        c1.m_focused = false;
                        c1.m_blink = false;
                    }
                    c.m_focused = true;

                    m_controlPressed = null;
                    if (c.m_type == "button" || c.m_type == "checkbox" || c.m_type == "opaqueimage"
                        || c.m_type == "background" || c.m_type == "irregularbackground")
                    {
                        if (c.m_pressed)
                        {
                            m_controlPressed = c.m_controlID;
                            return;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when a drag moved the controls or some control is hovered. A drag in
        /// progress takes priority over the hover handling below.
        /// </summary>
        public bool MouseMove(int _x, int _y, System.Windows.Forms.MouseButtons _mouseButtons)
        {
            if (!m_visible || m_grayed)
                return false;
            if (m_movable)

                for (int i = m_controls.Count - 1; i >= 0; i--)
                {
                    ControlText c = m_controls[i];
                    if (c.m_pressed && c.m_type == "windowbar")
                    {
                        if (c.m_controlID == "thumbnailpicture1")
                        {
                            // Both the new top-left and the new bottom-right corner must lie
                            // inside m_area. For example, with m_area at (0,0,200,200), a 40-wide
                            // control at x 150 moved 20 right has its right edge at 210, which
                            // Contains rejects, so nothing moves and the drag point stays where it
                            // was.
                            if (!m_area.Contains(c.m_pos.X + (_x - m_oldMouseX), c.m_pos.Y + (_y - m_oldMouseY))
                                ||
                                !m_area.Contains(c.m_pos.X + (_x - m_oldMouseX) + c.m_pos.Width, c.m_pos.Y + (_y - m_oldMouseY) + c.m_pos.Height))
                            {
                                return false;
                            }
                        }
                        // Every control moves by the same offset, so the whole screen moves
                        // together with the bar.
                        foreach (ControlText cc in m_controls)
                        {
                            cc.m_pos.X += (_x - m_oldMouseX);
                            cc.m_pos.Y += (_y - m_oldMouseY);
                        }
                        // For "titlebar" the recorded point is not updated: the host moves the window
                        // by the offset, which puts the pointer back on that point in the window.
                        if (c.m_controlID != "titlebar")
                        {
                            m_oldMouseX = _x;
                            m_oldMouseY = _y;
                        }
                        return true;
                    }
                }

            // True once any hoverable control is found hovered; it decides the return value and
            // whether the tooltip text is cleared.
            bool flag = false;
            for (int i = m_controls.Count - 1; i >= 0; i--)
            {
                ControlText c = m_controls[i];
                if (c.m_type == "image" || c.m_type == "text" || c.m_type == "opaqueimage")
                {
                    continue;
                }
                if (c.m_type == "button" && c.m_resizeEffect)
                {
                    // Buttons with the resize effect get every move, with a flag that is true when
                    // any mouse button is held.
                    c.m_animatedButton.Mouse(_x, _y, _mouseButtons != System.Windows.Forms.MouseButtons.None);
                }
                if (c.m_type == "button" || c.m_type == "checkbox"
                    || c.m_type == "slider" || c.m_type == "edit")
                {
                    bool wasHovered = c.m_hovered;
                    c.MouseMove(_x, _y, _mouseButtons);

                    // The hover has just started: the tooltip timer restarts, the hover point is
                    // saved and the hover sound plays once.
                    if (!wasHovered && c.m_hovered)
                    {
                        c.m_tooltip = 0;
                        m_hoveredMouse = new System.Drawing.Point(_x, _y);
                        flag = true;
                        SoundPlayer.PlaySound("hover.wav");
                    }
                    if (wasHovered && !c.m_hovered)
                    {
                        m_hoveredText = "";
                        c.m_tooltip = 0;
                    }

                    if (c.m_hovered)
                    {
                        flag = true;
                        // While the tooltip timer is still at 40 or below, this control takes sole
                        // hover: any other hovered control loses its hover and the shared tooltip
                        // state is cleared. Returning ends the scan, so the controls beneath it
                        // are not updated on this move.
                        if (c.m_tooltip <= 40)
                        {
                            m_hoveredMouse = new System.Drawing.Point(_x, _y);
                            for (int j = m_controls.Count - 1; j >= 0; j--)
                            {
                                if (m_controls[j].m_hovered && i != j)
                                {
                                    m_controls[i].m_tooltip = 0;
                                    m_controls[j].m_hovered = false;
                                    m_controls[j].m_tooltip = 0;
                                    m_hoveredText = "";
                                    Tooltip.s_tooltipString = "";
                                    Tooltip.s_foundTooltip = false;
                                }
                            }
                            return true;
                        }
                    }
                    else
                    {
                        c.m_tooltip = 0;
                    }
                }
            }
            if (!flag)
            {
                m_hoveredText = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans from the topmost control; the first control whose MouseUp returns true ends the
        /// scan.
        /// </summary>
        public void MouseUp(int _x, int _y)
        {
            if (!m_visible)
                return;
            for (int i = m_controls.Count - 1; i >= 0; i--)
            {
                ControlText c = m_controls[i];
                if (c.MouseUp(_x, _y))
                    return;
            }
        }

        /// <summary>
        /// Called once per tick. It advances every control's timer, picks the tooltip text and
        /// steps the opening or closing effect.
        /// </summary>
        public void Timer()
        {
            bool tooltipFound = false;
            bool tooltipShown = false;
            if (m_visible)
                m_counter++;
            for (int i = 0; i < m_controls.Count; i++)
            {
                ControlText c = m_controls[i];
                c.Timer();

                // A tooltip shows once its hover timer passes 40 ticks. The first such control in
                // list order wins; the controls after it still get their Timer.
                if (c.m_hovered && c.m_tooltip > 40 && !tooltipShown)
                {
                    m_hoveredText = c.m_tooltipText;
                    tooltipFound = tooltipShown = true;
                }
                else
                    if (c.m_hovered)
                        tooltipFound = true;

            }
            // Clears the text only when no control is hovered at all; a control that is hovered
            // but still waiting on its timer keeps the old text.
            if (!tooltipFound)
                m_hoveredText = "";


            // On the first tick after Show the effect starts again from black and zero scale.
            if (m_starting && m_uiStartCount == 0)
            {
                m_uiEffectColour = System.Drawing.Color.Black;
                m_uiEffectScale = 0;
            }
            if (m_starting)
                m_uiStartCount += m_uiStep;
            if (m_closing)
                m_uiEndCount -= m_uiStep;
            // Closing ends when the counter equals zero exactly. The screen is then hidden and the
            // counters reset, so the next Show starts clean.
            if (m_closing && m_uiEndCount == 0)
            {
                m_closing = false;
                m_visible = false;
                m_uiStartCount = 0;
                m_uiEndCount = s_uiThreshold;
                m_uiEffectColour = System.Drawing.Color.White;
                m_uiEffectScale = 0;
            }

            // The divisors below are never zero: opening needs m_uiStartCount below the threshold,
            // and closing decrements m_uiEndCount before this point, so it is under 30 while
            // m_uiStep is positive.
            if (m_starting || m_closing)
            {
                System.Drawing.Color c = System.Drawing.Color.White;
                float scale = 1;
                int color;
                if (m_uiStartCount < s_uiThreshold && m_starting)
                {
                    // Integer division: a count of 1 gives (255/29)*3 = 24, 20 gives (255/10)*3 =
                    // 75, and 29 gives 765, which is capped to 255. In this branch c stays white,
                    // so only the scale is used.
                    color = (255 / ((s_uiThreshold - m_uiStartCount))) * 3;
                    // Gaussian zoom exp(-(d/s_uiThreshold)^2), where d is the ticks left. d=30 gives about
                    // 0.37, d=15 gives about 0.78, and d=1 gives almost 1.
                    scale = (float)Math.Pow(Math.E, -((float)(s_uiThreshold - m_uiStartCount) / s_uiThreshold) * ((float)(s_uiThreshold - m_uiStartCount) / s_uiThreshold));
                    if (color > 255)
                        color = 255;
                }
                else if (m_uiEndCount > 0 && m_closing)
                {
                    // d = 30 - m_uiEndCount grows from 1 to 29 while closing, so the scale shrinks
                    // from almost 1 to about 0.39 and the colour value falls from 255 toward 24.
                    color = (255 / ((s_uiThreshold - m_uiEndCount))) * 3;
                    scale = (float)Math.Pow(Math.E, -((float)(s_uiThreshold - m_uiEndCount) / s_uiThreshold) * ((float)(s_uiThreshold - m_uiEndCount) / s_uiThreshold));
                    if (color > 255)
                        color = 255;
                    if (!m_nofade && m_menuEffect)
                        c = System.Drawing.Color.FromArgb(color, color, color, color);
                }
                else
                {
                    // Reached once the opening count hits the threshold, or when neither effect is
                    // active. The opening ends here and everything is drawn at full size and
                    // white.
                    if (m_uiStartCount >= s_uiThreshold && m_starting)
                    {
                        m_starting = false;
                        m_uiStartCount = 0;
                    }
                    color = 255;
                    scale = 1;
                    c = System.Drawing.Color.White;
                }
                m_uiEffectColour = c;
                m_uiEffectScale = scale;
            }
        }

        /// <summary>
        /// Only the first control with the id is checked; it counts as done when m_percent is
        /// exactly 100, and a missing id gives false.
        /// </summary>
        public bool IsProgressDone(string p)
        {
            foreach (ControlText c1 in m_controls)
            {
                if (c1.m_controlID == p)
                {
                    return c1.m_percent == 100;
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike most setters here, this one does not stop at the first match: every control with
        /// the id is updated.
        /// </summary>
        public void SetCheckbox(string _id, bool _checked)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_checked = _checked;
                }
            }
        }
        public bool GetCheckboxState(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    return c.m_checked;
                }
            }
            return false;
        }

        /// <summary>
        /// Also moves the animated button to the same rectangle; SetControlPos below updates only
        /// m_pos.
        /// </summary>
        public void SetControlPosition(string _id, int _x, int _y)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_pos.X = _x;
                    c.m_pos.Y = _y;
                    c.m_animatedButton.SetPosition(_x, _y, c.m_pos.Width, c.m_pos.Height);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the whole rectangle of the first match and keeps the animated button in step.
        /// </summary>
        public void SetControlRectangle(string _id, System.Drawing.Rectangle _r)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_pos = _r;
                    c.m_animatedButton.SetPosition(_r.X, _r.Y, _r.Width, _r.Height);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls ResetCaret after replacing the text, as InitScores does.
        /// </summary>
        public void SetControlText(string _id, string _text)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_text = _text;
                    c.ResetCaret();
                    return;
                }
            }
        }
        public void SetControlTooltipText(string _id, string _text)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_tooltipText = _text;
                    return;
                }
            }
        }
        /// <summary>
        /// Changes the name of every "image" extra of the first control with the id;
        /// "dragable_image" extras keep theirs.
        /// </summary>
        public void SetControlImage(string _id, string _text)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    foreach (Extras e in c.m_extras)
                    {
                        if (e.m_type == "image")
                        {
                            e.m_text = _text;
                        }
                    }
                   
                    return;
                }
            }
        }
        /// <summary>
        /// Returns null when no control has the id, so callers can tell a missing control from
        /// empty text.
        /// </summary>
        public string GetControlText(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    return c.m_text;
                }
            }
            return null;
        }
        /// <summary>
        /// A missing id gives an all-zero rectangle, which looks the same as a control that really
        /// is empty at the origin.
        /// </summary>
        public System.Drawing.Rectangle GetControlPos(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    return c.m_pos;
                }
            }
            return new System.Drawing.Rectangle(0, 0, 0, 0);
        }


        public void SetVisibleControl(string _id, bool _visible)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_visible = _visible;
                    return;
                }
            }
        }
        /// <summary>
        /// Returns m_percent of the first match, or 0 when the id is missing.
        /// </summary>
        public int GetSliderValue(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    return c.m_percent;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns right after Remove, so the foreach never moves on over the list it has just
        /// changed.
        /// </summary>
        public void RemoveControl(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    m_controls.Remove(c);
                    return;
                }
            }
        }

        /// <summary>
        /// Restarts the first animation with the id from frame 0; IsAnimationCompleted reads the
        /// same frame and count fields.
        /// </summary>
        public void StartAnimation(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id && c.m_type == "animation")
                {
                    c.m_animationStopped = false;
                    c.m_animationFrame = 0;
                    c.m_animationCount = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets each control's own m_movable flag, not this screen's m_movable. It does nothing
        /// while the screen is hidden.
        /// </summary>
        public void SetMovable(bool _movable)
        {
            if (!m_visible)
                return;
            foreach (ControlText c in m_controls)
            {
                c.m_movable = _movable;
            }
        }

        /// <summary>
        /// Moves only m_pos; unlike MoveControl, it does not update the animated buttons.
        /// </summary>
        public void MoveControls(int _dx, int _dy)
        {
            foreach (ControlText c in m_controls)
            {
                c.m_pos.X += _dx;
                c.m_pos.Y += _dy;
            } 
        }
        public void MoveControl(string _id, int _dx, int _dy)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_pos.X += _dx;
                    c.m_pos.Y += _dy;
                    c.m_animatedButton.SetPosition(c.m_pos.X, c.m_pos.Y, c.m_pos.Width, c.m_pos.Height);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike MouseDown, this sets the focus flag without clearing it on other controls.
        /// </summary>
        public void SetControlFocused(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_focused = true;
                    m_focus = m_controls.IndexOf(c);
                    return;
                }
            }
        }

        /// <summary>
        /// Counts ids that contain _id as a substring, of any control type: "thumb" matches both
        /// "thumb1" and "thumb12".
        /// </summary>
        public int GetImagesCount(string _id)
        {
            int k = 0;
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID.Contains(_id))
                {
                    k++;
                }
            }
            return k;
        }

        /// <summary>
        /// Only the first control with the id is changed, as in SetVisibleControl.
        /// </summary>
        public void ShowControl(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_visible = true;
                    return;
                }
            }
        }

        public void HideControl(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_visible = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the position only; the animated button keeps its old rectangle.
        /// </summary>
        internal void SetControlPos(string _id, int _x, int _y)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_pos.X = _x;
                    c.m_pos.Y = _y;
                    return;
                }
            }
        }

        /// <summary>
        /// A missing id reads as hidden.
        /// </summary>
        public bool GetControlVisible(string _id)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    return c.m_visible;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns on the resize effect, which makes MouseMove feed mouse input to this button's
        /// animated button.
        /// </summary>
        public void SetControlResizable(string _id, bool _resize)
        {
            foreach (ControlText c in m_controls)
            {
                if (c.m_controlID == _id)
                {
                    c.m_resizeEffect = _resize;
                    break;
                }
            }
        }
        /// <summary>
        /// Sets the resize effect on every control, whatever its type.
        /// </summary>
        public void SetControlsResizable(bool _resize)
        {
            foreach (ControlText c in m_controls)
            {
                c.m_resizeEffect = _resize;
            }
        }

        /// <summary>
        /// The topmost hovered control that allows tooltips decides the result: true while its
        /// timer is from 40 up to 299. For example, 120 gives true and 300 gives false, and the
        /// scan stops there either way.
        /// </summary>
        public bool HasTooltip()
        {
            if (!m_visible || m_grayed)
                return false;
            for (int i = m_controls.Count - 1; i >= 0; i--)

            {
                if (m_controls[i].m_allowTooltip)
                {
                    ControlText c = m_controls[i];
                    if (c.m_hovered && c.m_tooltip >= 40 && c.m_tooltip < 300)
                    {
                        return true;
                    }
                    if (c.m_hovered)
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True only once the last frame is reached and m_animationCount is above ten per image
        /// plus ten. For example, 5 images need frame 4 and a count over 60. A missing id gives
        /// false.
        /// </summary>
        public bool IsAnimationCompleted(string _animID)
        {
            for (int i = 0; i < m_controls.Count; i++)
            {
                ControlText c = m_controls[i];
                if (c.m_controlID == _animID && c.m_type == "animation")
                {
                    if (c.m_animationFrame < c.m_countImages - 1)
                    {
                        return false;
                    }
                    if (c.m_animationCount > c.m_countImages * 10 + 10)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the bounds used to limit clicks on, and drags of, the "thumbnailpicture1"
        /// windowbar.
        /// </summary>
        public void SetArea(System.Drawing.Rectangle _area)
        {
            m_area = _area;
        }
    }
}
