/*
 * Represents one on-screen UI element whose behaviour is selected by the string in m_type, such as
 * button, checkbox, edit, slider, progress, animation or background. The constructor stores the
 * shared texture, font, colour and text managers and the layout extras. DrawText then renders the
 * element through those managers, offset by a slide-in value. InputKey edits m_text around a
 * caret. MouseDown and MouseMove hit-test the point, using a per-pixel alpha check on the first
 * image, and set m_pressed, m_hovered, m_percent or m_pos; MouseUp clears m_pressed. Timer
 * advances the counters DrawText reads: tooltip fade, caret blink, progress fill, button resize
 * and animation frames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.DirectX.Direct3D;


namespace DXGameBase
{
    /// <summary>
    /// Class to hold a control that can contain text.
    /// </summary>
	public class ControlText
	{
        /// <summary>
        /// The alpha threshold used to determine whether a mouse down/move event is on a control or not,
        /// matches the threshold in the 2d engine.
        /// </summary>
        private static int s_alphaThreshold = 10;
		
        /// <summary>
        /// rectangle position on the scren
        /// </summary>
        public Rectangle m_pos;
        /// <summary>
        /// some control may contain a text. i.e. edit box or a button
        /// </summary>
        public string m_text;
        /// <summary>
        /// the final full text to be shown eg. the current completed text with the text on the tooltip
        /// </summary>
        public string m_tooltipText;
        /// <summary>
        /// Reference to owner of font manager for text controls.
        /// </summary>
        FontManager m_fontManager;
        /// <summary>
        /// Contains the colours for the controls
        /// </summary>
        ColourManager m_colourManager;
        /// <summary>
        /// some controls may have a custom id.
        /// </summary>
        public string m_controlID;
        /// <summary>
        /// string of the font of the text.
        /// </summary>
        public string m_font;

        /// <summary>
        /// quick access to local texture manager
        /// </summary>
        TextureManager m_textureManager;
        /// <summary>
        /// Contains the different texts
        /// </summary>
        TextsManager m_textsManager;

        /// <summary>
        /// if this control is  in edit mode to allow user enter their own data.
        /// </summary>
        public bool m_edit;
        /// <summary>
        /// mouse position hovered on this control.
        /// </summary>
        public Point m_hoveredMouse;
        /// <summary>
        /// caret position on the edit control
        /// </summary>
        int m_caretPosition;

	    /// <summary>
	    /// the extras inside this control.  usually for windowframe, there are more than 1 image for animation
	    /// </summary>
        public List<Extras> m_extras;
        /// <summary>
        /// Contains the type of control
        /// </summary>
        public string m_type;

        /// <summary>
        /// the number of images in the control.
        /// </summary>
        public int m_countImages;

        /// <summary>
        /// a variable to hold a timer to toggle the edit blink caret
        /// </summary>
        int m_blinkTimer;

	    /// <summary>
	    /// if the edit control is the focused one
	    /// </summary>
        public bool m_focused;
        /// <summary>
        /// if the mouse is hovering over this control
        /// </summary>
        public bool m_hovered;
        /// <summary>
        /// if the control is pressed on
        /// </summary>
        public bool m_pressed;
        /// <summary>
        /// a variable to hold size of percentage for progress bar
        /// </summary>
        public int m_percent;

        /// <summary>
        /// if the checked item is checked
        /// </summary>
        public bool m_checked;
        /// <summary>
        /// if this control can be moveable by user.
        /// </summary>
        public bool m_movable;
        /// <summary>
        /// number of animation in the control for animation type only.
        /// </summary>
        public int m_animationCount;

        /// <summary>
        /// animation current frame for the current animation playing
        /// </summary>
        public int m_animationFrame;

        /// <summary>
        /// represent if the caret in the edit box is blinking or not.
        /// </summary>
        public bool m_blink = true;

        /// <summary>
        /// a simple controlled tooltip timer.
        /// </summary>
        public int m_tooltip;

        /// <summary>
        /// name of the colour used for the control's text.
        /// </summary>
        public string m_colour;
        /// <summary>
        /// if this control can be visible or not
        /// </summary>
        public bool m_visible = true;

        /// <summary>
        /// special animation button for resizing effect
        /// </summary>
        public AnimatedButton m_animatedButton;

        /// <summary>
        /// tick counter for the timer
        /// </summary>
        public int timerCount;

        /// <summary>
        /// special frame boolean flag to see if the animation have been stopped if we only want to play animation once.
        /// </summary>
        public bool m_animationStopped = true;
        /// <summary>
        /// boolean flag to enable or disable the resizing effect
        /// </summary>
        public bool m_resizeEffect = true;

        /// <summary>
        /// boolean flag to quickly indicate if the control allow a tooltip or not.
        /// </summary>
        public bool m_allowTooltip;	    

	    /// <summary>
	    /// contructor
	    /// </summary>
	    /// <param name="_textureManager"></param>
        /// <param name="_fontManager"></param>
	    /// <param name="_colourManager"></param>
	    /// <param name="_textsManager"></param>
	    /// <param name="_type"></param>
	    /// <param name="_id"></param>
	    /// <param name="_text"></param>
	    /// <param name="_pos"></param>
	    /// <param name="_font"></param>
	    /// <param name="_colour"></param>
	    /// <param name="_edit"></param>
	    /// <param name="_extras"></param>
        public ControlText(TextureManager _textureManager, FontManager _fontManager, ColourManager _colourManager, TextsManager _textsManager, string _type, string _id, string _text, Rectangle _pos, string _font, string _colour, bool _edit, List<Extras> _extras)
		{
            // The four managers are kept for the control's lifetime. Every draw and hit test looks
            // up animations, textures, fonts, colours and texts through them by name.
            m_textureManager = _textureManager;
			m_fontManager = _fontManager;
		    m_colourManager = _colourManager;
		    m_textsManager = _textsManager;
			
		    m_type = _type;
            m_pos= _pos;
            m_text = _text;
            m_controlID= _id;
            m_font = _font;
		    m_colour = _colour;
            m_edit= _edit;
            // m_text must be non-null here. The caret starts after the last character, so typing
            // appends: "abc" gives caret 3.
            m_caretPosition = m_text.Length;
            m_extras= _extras;

		    m_focused = false;
		    // This overrides the field initialiser of true. Timer only advances m_blinkTimer while
		    // m_blink is true, and DrawText sets it once an edit control is focused.
		    m_blink = false;
		    m_hovered = false;

		    m_tooltipText = m_text;

		    // Only these four types get m_allowTooltip, and they are the same four for which Timer
		    // counts m_tooltip. The comparison is case-sensitive, unlike the lowercased slider
		    // check below.
		    if(m_type == "button" || m_type == "checkbox" || m_type == "slider" || m_type == "edit") {
                m_allowTooltip = true;
		    }

            // Initialise the progress bar.
            if(m_type.ToLower() == "slider" && m_pos.Width > 0) {
                // A slider's starting percentage comes from the X offset of its second extra
                // relative to the control width, so a slider needs at least two extras. An offset
                // of 50 in a width of 200 gives 25. The result is clamped to 0..100, so an offset
                // of 250 gives 125, stored as 100, and a negative offset gives 0.
                m_percent = (int)((float)m_extras[1].m_pos.X / m_pos.Width * 100);
                m_percent = m_percent > 100 ? 100 : m_percent;
                m_percent = m_percent < 0 ? 0 : m_percent;
            }
            else {
                // Every other type, and a zero-width slider, starts at 0. A progress bar then
                // fills by one per Timer call.
                m_percent = 0;
            }

            // Initialise the animation button.
            double duration = 3f;
            // The three sequences a, b and c are grouped into finalValues in that order and passed
            // to AnimatedButton along with the control rectangle. flipHeight is shared by b and c.
            double flipDuration = 2;
            double hopDuration = 1;

            double flipHeight = 1.1;
            V1[] a = { new V1(0.9, duration), new V1(1, duration) };
            V1[] b = { new V1(flipHeight, flipDuration), new V1(1, flipDuration) };
            V1[] c = { new V1(0.8, hopDuration), new V1(flipHeight, flipDuration), new V1(1, hopDuration) };
            V1[][] finalValues = { a, b, c };

            // DrawText reads this object's GetRectangle to enlarge a hovered button, and Timer
            // ticks it for buttons whose m_resizeEffect is set. It is built from m_pos once, so
            // later moves of m_pos do not reach it.
            m_animatedButton = new AnimatedButton(m_pos.X, m_pos.Y, m_pos.Width, m_pos.Height, finalValues);
		}

        /// <summary>
        /// return the caret position to the most righted.
        /// </summary>
        public void ResetCaret()
        {
            // This puts the caret back after the last character, the same upper bound that
            // InputKey's Right key respects. It matters when m_text is replaced from outside,
            // because a shorter text would otherwise leave the caret past its end.
            m_caretPosition = m_text.Length ;
        }

        /// <summary>
        /// drawing the text to control.
        /// </summary>
        /// <param name="_g"></param>
        /// <param name="_grayed"></param>
        /// <param name="_effectColour"></param>
        /// <param name="_sx"></param>
        /// <param name="_sy"></param>
        /// <param name="_resizeEffect"></param>
        /// <param name="_effect"></param>
        /// <param name="_background"></param>
	    /// <param name="_starting"></param>
        public void DrawText(TempGraphics _g,bool _grayed, Color _effectColour, float _sx, float _sy, bool _resizeEffect, float _effect, bool _background,bool _starting)
        {
            // imageCount is rebuilt on every draw from the extras whose type is "image", matched
            // case-insensitively. Several branches index m_extras by frame number, so they assume
            // the image extras come first in the list.
            int imageCount = 0;
            // Despite its name, grayedColor is the incoming effect colour unless the control is
            // grayed. It tints images and frames, while effectColour below tints text.
            Color grayedColor = _grayed ? Color.Gray: _effectColour;

		    // Passing White means no override, so text uses the control's own named colour. Any
		    // other colour replaces it.
		    Color effectColour = _effectColour == Color.White ? m_colourManager.GetColour(m_colour) : _effectColour;

		    /*
		     * Effect:       _background:       effect:
		     * slide down    -                  -((background ? 768 : 1024) * (1f - _effect))
		     * slide up      -                  (background ? 768 : 1024) * (1f - _effect)
		     * 
		     */
		    float effectY;
		    // The slide offset follows (1 - _effect). For a non-background control at _effect
		    // 0.75, starting gives -(1024 × 0.25) = -256, so content sits 256 units above its
		    // place; not starting gives +256. At _effect 1 the offset is 0.
		    if(_starting) {
                effectY = -((_background ? 768 : 1024) * (1f - _effect));
		    }
		    else {
			    effectY = ((_background ? 768 : 1024) * (1f - _effect));
		    }
                
            // The offset is computed first, but an invisible control draws nothing, not even the
            // debug frame.
            if(!m_visible) {
                return;
            }
		    
            foreach (Extras extra in m_extras)
            {
                if (extra.m_type.ToLower() == "image")
                    imageCount++;
            }

            // m_countImages is refreshed only here, so it holds the count from the most recent
            // visible draw.
            m_countImages = imageCount;
            // This sets the base scale for every draw below. The branches that change the scale
            // (winimg and the hovered button) restore it to these values afterwards.
            _g.TransformScaleDX(_sx, _sy, 1);
            
            TextureWrap texture ;
            Animation anim;
            if(m_type == "irregularbackground") {
                Rectangle pos = m_pos;
                pos.Y += (int)effectY;
                // The text key is resolved through the texts manager when that key is known, and
                // otherwise used as is. Only this branch tolerates a null texts manager.
                string text = m_textsManager !=null && m_textsManager.IsText(m_text) ? m_textsManager.GetText(m_text) : m_text ;
                // A resolved text containing "irregular" selects the hanging style, with the last
                // argument true. Otherwise the standard style is drawn. Both use the
                // "irregularframe" texture set.
                if(text.Contains("irregular")) {
                    // Draw the alternate frame style, i.e. the hanging style frame
				    DrawBackground.DrawIrregularPatternFrame(_g, ref m_textureManager, pos, "irregularframe", grayedColor, false, "", true);
			    }
			    else {
                    // Draw the original style frame
				    DrawBackground.DrawIrregularPatternFrame(_g, ref m_textureManager, pos, "irregularframe", grayedColor, false, "", false);
			    }
                return;
            }

            if (m_type == "background")
            {
                // With no image extras, the frame pattern is named by the resolved text. GetText
                // is called here without the IsText check used elsewhere.
                if (imageCount < 1)
                {
				    Rectangle pos = m_pos;
				    string text = m_textsManager.GetText(m_text);
				    pos.Y += (int)effectY;
				    DrawBackground.DrawPatternFrame(_g, ref m_textureManager, pos, text, grayedColor, false, "");
			    }
                else
                {
                    // Otherwise only the first extra is drawn, whatever its type, at its offset
                    // plus the slide.
                    anim = m_textureManager.GetAnimation(m_extras[0].m_text);
                    texture = m_textureManager.GetTexture(anim.m_textureID);
                    anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[0].m_pos.X, m_pos.Y + m_extras[0].m_pos.Y + (int)effectY, grayedColor);
                }

                // When the global debug flag is on, m_pos is outlined in red. Each branch repeats
                // this before returning.
                if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
                return;
            }
            else if (m_type == "animation")
            {
                int i;
                // Frames 0 through m_animationFrame are all drawn in order, each at its own
                // extra's offset, so earlier frames stay underneath later ones. At frame 2, extras
                // 0, 1 and 2 are drawn. Timer advances m_animationFrame.
                for (i = 0; i <= m_animationFrame; i++)
                {
                    anim = m_textureManager.GetAnimation(m_extras[i].m_text);
                    texture = m_textureManager.GetTexture(anim.m_textureID);
                    anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[i].m_pos.X, m_pos.Y + m_extras[i].m_pos.Y + (int)effectY, grayedColor);

                    if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
                }
                return;
            }
	    else if(m_type == "opaqueimage" && m_controlID == "picture2") {
            // This is matched by type and ID together. It uses the first extra's animation but
            // draws from the "ghost_img" texture, and draws nothing if that texture has not been
            // loaded.
            anim = m_textureManager.GetAnimation(m_extras[0].m_text);
            texture = m_textureManager.GetTexture("ghost_img");
            if (texture.m_texture == null) return;
            // The animation's source area is moved to X 0 and Y equal to the texture's original
            // height. Sampling therefore starts below that many rows of the texture.
            anim.m_srcArea.X = 0;
            anim.m_srcArea.Y = m_textureManager.GetTexture("ghost_img").m_originalHeight;
            anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[0].m_pos.X, m_pos.Y + m_extras[0].m_pos.Y + (int)effectY, grayedColor);
                    if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
            return;
	    }
		else if(m_controlID == "winimg") {
			// Initialise variables.
			anim = m_textureManager.GetAnimation(m_extras[0].m_text);
			// This branch is selected by control ID alone, whatever m_type is. It draws nothing if
			// "original_img" has not been loaded.
			texture = m_textureManager.GetTexture("original_img");
			if (texture.m_texture == null) return;

			// Scale
			float scale = 0.75f;

			// Draw the frame
			Rectangle imagePos = new Rectangle();
			// The tray frame is placed at 0.75 of m_pos, with a 16-unit margin on each side. For
			// m_pos (100, 200) and a 400×300 texture, the frame is at (59, 134) and is 332×257,
			// plus the slide on Y. The image is then drawn at full m_pos coordinates under the
			// 0.75 scale, so it lands inside the frame.
			imagePos.X = (int)(scale * m_pos.X) - 16;
			imagePos.Y = (int)(scale * m_pos.Y) - 16 + (int)effectY;
			imagePos.Width = (int)(scale * texture.m_originalWidth) + 32;
			imagePos.Height = (int)(scale * texture.m_originalHeight) + 32;
			DrawBackground.DrawTrayFrame( _g, ref m_textureManager, imagePos, "smallframe", grayedColor);
			// Scale
			_g.TransformScaleDX(scale * _sx, scale * _sy, 1);

			// Draw the image
			anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[0].m_pos.X, m_pos.Y + m_extras[0].m_pos.Y + (int)effectY, grayedColor);

			// Back to original
			_g.TransformScaleDX(_sx, _sy, 1);
			
            if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
			return;
		}
            else if (m_type == "button")
            {
                // AnimatedButton's current rectangle drives the hover enlargement.
                RectangleF destRect = m_animatedButton.GetRectangle();

                // Frame 0 is the idle image and frame 1 is shown when the button is pressed or
                // hovered. With fewer than two images, the check below falls back to frame 0.
                int buttonFrame = !m_pressed && !m_hovered ? 0 : 1;
                Color btnColor = _grayed ? Color.Gray : grayedColor;

                float scaleX = 1;
                float scaleY = 1;
                // The resize effect applies only once the slide-in has finished (_effect >= 1) and
                // the control is hovered. destRect is divided by the scale below so the draw
                // position stays put under the enlarged transform.
                if (_resizeEffect && m_resizeEffect && _effect >= 1 && m_hovered)
                {
                    // The scale is the animated size over the resting size. A destRect width of
                    // 110 against an m_pos width of 100 gives 1.1. Dividing destRect.X and Y by
                    // this scale at draw time keeps the drawn position in unscaled coordinates.
                    scaleX = (destRect.Width / m_pos.Width);
                    scaleY = (destRect.Height / m_pos.Height);
                    _g.TransformScaleDX(scaleX * _sx, scaleY * _sy, 1);
                }

                if (buttonFrame >= imageCount)
                {
                    buttonFrame = 0;
                }
                // draw the frame and draw the button with indication
                if (imageCount > 0)
                {

                    anim = m_textureManager.GetAnimation(m_extras[buttonFrame].m_text);
                    texture = m_textureManager.GetTexture(anim.m_textureID);

                    Color baseColor = grayedColor;
                    // m_tooltip counts up while the button is hovered. For values 1..39, the
                    // channel change is 50 - 5 × (40 - t) / 2 in integer maths. t=1 gives -47,
                    // t=20 gives 0 and t=39 gives +48, each clamped to 0..255. From 40 on, the
                    // change is +1. At 0 it is +50, and a grayed control is forced to Gray only in
                    // that case.
                    if (m_tooltip > 0 && m_tooltip < 40)
                        btnColor = Color.FromArgb(baseColor.A,
                                                    Math.Max(Math.Min(baseColor.R + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                    Math.Max(Math.Min(baseColor.G + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                    Math.Max(Math.Min(baseColor.B + 50 - 5 * (40 - m_tooltip) / 2, 255), 0));
                    else if (m_tooltip >= 40)
                        btnColor = Color.FromArgb(baseColor.A,
                                                        Math.Min(baseColor.R + 1, 255),
                                                        Math.Min(baseColor.G + 1, 255),
                                                        Math.Min(baseColor.B + 1, 255));
                    else
                    {
                        btnColor = Color.FromArgb(baseColor.A,
                                                        Math.Min(baseColor.R + 50, 255), 
                                                        Math.Min(baseColor.G + 50, 255),
                                                        Math.Min(baseColor.B + 50, 255));
                        if (_grayed) btnColor = Color.Gray;
                    }

                    // There are three placements. A hovered button with both resize flags on after
                    // the slide is drawn at destRect under the enlarged transform, which is then
                    // restored. With the caller's resize flag off but the control's on, a separate
                    // downward slide of 1024 × (1 - _effect) is used, ignoring _starting and
                    // _background. Otherwise the normal slide offset applies.
                    if (_resizeEffect && m_resizeEffect && _effect >= 1 && m_hovered)
                    {
                        anim.Draw(_g, texture.m_texture, (int)(destRect.X / scaleX), (int)(destRect.Y / scaleY), btnColor);
                        _g.TransformScaleDX(_sx, _sy, 1);
                    }
                    else if (!_resizeEffect && m_resizeEffect)
                    {
                        anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, (int)(1024 * (1f - _effect)) + m_pos.Y + m_extras[buttonFrame].m_pos.Y, btnColor);
                    }
                    else
                    {
                        anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, btnColor);
                    }
                }
                if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
                return;
            }
            else if (m_type == "checkbox")
            {
                // When hovered, the frame is half the image count, so 4 images give frame 2. A
                // checked box always uses frame 1, whether hovered or not.
                int buttonFrame = m_hovered ? imageCount / 2 : 0;

                if (m_checked) buttonFrame = 1;

                anim = m_textureManager.GetAnimation(m_extras[buttonFrame].m_text);
                texture = m_textureManager.GetTexture(anim.m_textureID);
                Color btnColor = _grayed ? Color.Gray : grayedColor;
                Color baseColor = grayedColor;
                // As for the button, the fade is clamped to 0..255.
                if (m_tooltip > 0 && m_tooltip < 40)
                    btnColor = Color.FromArgb(baseColor.A,
                                                        Math.Max(Math.Min(baseColor.R + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                        Math.Max(Math.Min(baseColor.G + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                        Math.Max(Math.Min(baseColor.B + 50 - 5 * (40 - m_tooltip) / 2, 255), 0));
                else if (m_tooltip >= 40)
                    btnColor = Color.FromArgb(baseColor.A, 
                                                    Math.Min(baseColor.R+1, 255), 
                                                    Math.Min(baseColor.G+1, 255), 
                                                    Math.Min(baseColor.B+1,255) );
                else
                {
                    btnColor = Color.FromArgb(baseColor.A,
                                                        Math.Min(baseColor.R + 50, 255),
                                                        Math.Min(baseColor.G + 50, 255),
                                                        Math.Min(baseColor.B + 50, 255));
                    if (_grayed) btnColor = Color.Gray;
                }

                // Unlike the button, this uses the 1024 slide whenever the caller's resize flag is
                // off, without checking m_resizeEffect.
                if (!_resizeEffect)
                {
                    anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, (int)(1024 * (1f - _effect)) + m_pos.Y + m_extras[buttonFrame].m_pos.Y, btnColor);
                }
                else
                {
                    anim.Draw(_g, texture.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, btnColor);
                }

                // Controls whose ID contains "title" or "user" also draw the raw m_text at the
                // third extra's offset, clipped to the control size. The text is not resolved
                // through the texts manager here.
                if (m_controlID.Contains("title") || m_controlID.Contains("user"))
                {
                    buttonFrame = 2;
				    m_fontManager.GetFont(m_font).DrawTextMultiline(m_text, _g, m_pos.X + m_extras[buttonFrame].m_pos.X, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, m_pos.Width, m_pos.Height, effectColour);
                }

                if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
                return;
            }
            else if (m_type == "edit")
            {
                // An edit control draws only when it has image extras and then needs at least
                // three extras: the box, the focus overlay and the text area. With no images, the
                // edit branch ends without returning and the generic extras loop at the end draws
                // it instead.
                int buttonFrame = 0;
                Color btnColor = _grayed ? Color.Gray : grayedColor;

                if (imageCount > 0)
                {
                    Animation anim0 = m_textureManager.GetAnimation(m_extras[buttonFrame].m_text);
                    Animation anim1 = m_textureManager.GetAnimation(m_extras[buttonFrame + 1].m_text);
                    TextureWrap texture0 = m_textureManager.GetTexture(anim0.m_textureID);
                    TextureWrap texture1 = m_textureManager.GetTexture(anim1.m_textureID);

                    Color baseColor = grayedColor;
                    // This is the same tooltip fade as the button, except that alpha is forced to
                    // 255.
                    if (m_tooltip > 0 && m_tooltip < 40)
                        btnColor = Color.FromArgb(255,
                                                    Math.Max(Math.Min(baseColor.R + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                    Math.Max(Math.Min(baseColor.G + 50 - 5 * (40 - m_tooltip) / 2, 255), 0),
                                                    Math.Max(Math.Min(baseColor.B + 50 - 5 * (40 - m_tooltip) / 2, 255), 0));
                    else if (m_tooltip >= 40)
                        btnColor = Color.FromArgb(255,
                                                        Math.Min(baseColor.R + 1, 255),
                                                        Math.Min(baseColor.G + 1, 255),
                                                        Math.Min(baseColor.B + 1, 255));
                    else
                    {
                        btnColor = Color.FromArgb(255,
                                                        Math.Min(baseColor.R + 50, 255),
                                                        Math.Min(baseColor.G + 50, 255),
                                                        Math.Min(baseColor.B + 50, 255));
                        if (_grayed) btnColor = Color.Gray;
                    }

                    anim0.Draw(_g, texture0.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, btnColor);

                    // The second image is drawn over the first only while the edit is focused.
                    if (m_focused)
                    {
                        buttonFrame = 1;
                        anim1.Draw(_g, texture1.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, btnColor);
                    }

                    buttonFrame = 2; // text
					
					// Create the object containing the text info.
					string text = m_textsManager.IsText(m_text) ? m_textsManager.GetText(m_text) : m_text;
					
				   // The text is clipped to the third extra's width and height and tinted with the
				   // text colour, not the image tint.
				   m_fontManager.GetFont(m_font).DrawTextMultiline(text, _g, m_pos.X + m_extras[buttonFrame].m_pos.X, (int)(m_pos.Y + m_extras[buttonFrame].m_pos.Y + effectY), m_extras[buttonFrame].m_pos.Width, m_extras[buttonFrame].m_pos.Height, effectColour);

                    if (m_edit)
                    {
                        // The caret offset is measured on the raw m_text at m_caretPosition, not
                        // on the resolved text drawn above.
                        int distance = m_fontManager.GetFont(m_font).GetCharacterOffset(m_text, m_caretPosition);

                        // Focusing starts the blink. Timer then cycles m_blinkTimer through 0..29,
                        // so "caret_blink" is shown for ticks 15..29 of each 30-tick cycle.
                        // Nothing here sets m_blink back to false.
                        if (m_focused)
                            m_blink = true;

                        // draw the edit's caret
                        Animation caretAnim = m_textureManager.GetAnimation((m_blink && m_blinkTimer >= 15) ? "caret_blink" : "caret");

                        TextureWrap caretTexture = m_textureManager.GetTexture(caretAnim.m_textureID);
                        caretAnim.Draw(_g, caretTexture.m_texture, m_pos.X + m_extras[buttonFrame].m_pos.X + distance, m_pos.Y + m_extras[buttonFrame].m_pos.Y + (int)effectY, grayedColor);
                    }
                    if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
                    return;
                }
            }
            else if (m_type == "progress")
            {
                // The first extra is the full bar. The second is cropped to m_percent of its
                // source width: a width of 200 at 40 percent gives 80. The crop is wrapped in a
                // new Animation on the "buttons" texture, so the second extra's own texture ID is
                // not used for the fill.
                Animation anim0 = m_textureManager.GetAnimation(m_extras[0].m_text);
                TextureWrap texture0 = m_textureManager.GetTexture(anim0.m_textureID);
                anim0.Draw(_g, texture0.m_texture, m_pos.X + m_extras[0].m_pos.X, m_pos.Y + m_extras[0].m_pos.Y + (int)effectY, grayedColor);

                anim0 = m_textureManager.GetAnimation(m_extras[1].m_text);
                Rectangle rect0 = new Rectangle(anim0.m_srcArea.Left, anim0.m_srcArea.Top, anim0.m_srcArea.Width * m_percent / 100, anim0.m_srcArea.Height);
                anim0 = new Animation("a0", "buttons", rect0);
                texture0 = m_textureManager.GetTexture(anim0.m_textureID);
                anim0.Draw(_g, texture0.m_texture, m_pos.X + m_extras[1].m_pos.X, m_pos.Y + m_extras[1].m_pos.Y + (int)effectY, grayedColor);
                return;
            }
            // All remaining types end up here, including text, image, slider, windowbar and an
            // edit without images. Content extras are skipped, image and dragable_image extras are
            // drawn, and text extras draw the resolved text except on sliders.
            foreach (Extras extra in m_extras)
            {
                if (extra.m_type == "content")
                    continue;

                if (extra.m_type == "image" || extra.m_type == "dragable_image")
                {
                    anim = m_textureManager.GetAnimation(extra.m_text);
                    texture = m_textureManager.GetTexture(anim.m_textureID);

                    // As with the button, the caller's resize flag being off with the control's
                    // flag on selects the 1024 downward slide.
                    if (!_resizeEffect && m_resizeEffect)
                    {
                        anim.Draw(_g, texture.m_texture, m_pos.X + extra.m_pos.X, (int)(1024 * (1f - _effect)) + m_pos.Y + extra.m_pos.Y, grayedColor);
                        continue;
                    }

                    anim.Draw(_g, texture.m_texture, m_pos.X + extra.m_pos.X, m_pos.Y + extra.m_pos.Y + (int)effectY, grayedColor);
                }
                else if (extra.m_type == "text" && m_type != "slider")
                {
                    string text = m_textsManager.IsText(m_text) ? m_textsManager.GetText(m_text) : m_text;
						
					m_fontManager.GetFont(m_font).DrawTextMultiline(text, _g, m_pos.X + extra.m_pos.X, m_pos.Y + extra.m_pos.Y + (int)effectY, extra.m_pos.Width, extra.m_pos.Height, effectColour);
                }
            }

            // This is the debug outline for the generic path.
            if (Debug.s_debug) DrawBackground.DrawDebugFrame(_g, ref m_textureManager, m_pos, Color.Red);
        }
	    /// <summary>
	    /// key up
	    /// </summary>
	    /// <param name="_e"></param>
	    /// <returns></returns>
		public bool KeyUp(System.Windows.Forms.KeyEventArgs _e)
		{
			// Key releases are always reported as handled and change no state.
			return true;
		}

	    /// <summary>
	    /// key stroke
	    /// </summary>
	    /// <param name="_e"></param>
	    /// <param name="_keyCharacter"></param>
	    /// <returns></returns>
        public bool InputKey(System.Windows.Forms.Keys _e, char _keyCharacter)
        {
            // An invisible control ignores keys and returns false. Otherwise every key returns
            // true, handled or not. m_edit and m_focused are not checked here.
            if (!m_visible)
                return false;

            switch (_e)
            {
                case System.Windows.Forms.Keys.Left:
                    // The caret stays in the range 0..m_text.Length.
                    if (m_caretPosition > 0)
                        m_caretPosition--;
                    break;
                case System.Windows.Forms.Keys.Right:
                    if (m_caretPosition < m_text.Length)
                        m_caretPosition++;
                    break;
                case System.Windows.Forms.Keys.Back:
                    // Backspace removes the character before the caret and moves the caret back:
                    // "abc" with caret 2 becomes "ac" with caret 1.
                    if (m_text.Length > 0 && m_caretPosition > 0)
                    {
                        m_text = m_text.Remove(m_caretPosition - 1, 1);
                        m_caretPosition--;
                    }
                    break;
                case System.Windows.Forms.Keys.Delete:
                    // Delete removes the character at the caret and leaves the caret where it is.
                    if (m_text.Length > 0 && m_caretPosition < m_text.Length)
                    {
                        m_text = m_text.Remove(m_caretPosition, 1);
                    }
                    break;
                // Up falls into the default case, so it is treated like any other key and only a
                // non-null _keyCharacter is inserted.
                case System.Windows.Forms.Keys.Up:
                default:
				
				    float scale = m_fontManager.GetFont(m_font).m_scale;
				    float width = (int)(m_fontManager.GetFont(m_font).GetTextLength(m_text + ((char)_e).ToString()) * scale);

					// Keys that carry no character, reported as '\0', leave the text and caret
					// unchanged.
					if(_keyCharacter == '\0')
					{
						break;
					}

                    string toAdd = "" + _keyCharacter;
                    // Both branches insert at the caret, and position 0 inserts at the front. "ac"
                    // with caret 1 plus 'b' gives "abc" with caret 2. No length limit is applied
                    // here.
                    if (m_caretPosition > 0)
                    {
                        m_text = m_text.Insert(m_caretPosition, toAdd);
                    }
                    else
                    {
                        m_text = m_text.Insert(0, toAdd);
                    }
                    m_caretPosition++;
					
                    break;
            }
            
            return true;
        }
	
	    /// <summary>
	    /// mouse down
	    /// </summary>
	    /// <param name="_x"></param>
	    /// <param name="_y"></param>
	    /// <returns></returns>
		public bool MouseDown(int _x, int _y)
		{
            // indexOffset will hold the index of the first image extra, or stay -1 if there is
            // none.
            int indexOffset = -1;
            if (!m_visible)
                return false;

            // Need to take into account fancy/oddly offset controls.
            Rectangle realPosition = m_pos;
            // realPosition grows to cover extras that stick out. Negative offsets move its origin,
            // and the width and height stretch to the farthest extra edge. For m_pos (100, 100,
            // 50, 20) and an extra at (-10, 0, 80, 20), X becomes 90 and the width 70.
            foreach (Extras extra in m_extras)
            {
                if (extra.m_pos.X < 0)
                    realPosition.X += extra.m_pos.X;

                if (extra.m_pos.Y < 0)
                    realPosition.Y += extra.m_pos.Y;

                if (extra.m_pos.X + extra.m_pos.Width > realPosition.Width)
                    realPosition.Width = extra.m_pos.X + extra.m_pos.Width;

                if (extra.m_pos.Y + extra.m_pos.Height > realPosition.Height)
                    realPosition.Height = extra.m_pos.Y + extra.m_pos.Height;
            }

		    // Hacky exception for the slider, we use this if we're offset and the mouse has missed our controls possibleposition.
            if (realPosition.Contains(_x, _y) && m_type == "slider")
            {
                // A slider accepts a press anywhere in the extended area. Left of m_pos gives 0,
                // right of it gives 100, and in between the percentage is proportional: X 100,
                // width 200 and a click at 150 give 25.
                if (m_type == "slider")
                {
                    if (m_pos.X > _x)
                    {
                        m_percent = 0;
                    }
                    else if (_x > m_pos.X + m_pos.Width)
                    {
                        m_percent = 100;
                    }
                    else
                    {
                        m_percent = (int)((float)(_x - m_pos.X) / m_pos.Width * 100);
                        m_percent = m_percent > 100 ? 100 : m_percent;
                        m_percent = m_percent < 0 ? 0 : m_percent;
                    }

                    // The handle is placed relative to the control, clamped so that its right edge
                    // stays inside, and centred vertically. With width 200, a 20-wide handle and
                    // m_pos.X 100, a click at 150 gives X 50 and a click at 290 gives X 180. A
                    // height of 30 with a 10-high handle gives Y 10.
                    foreach (Extras extra in m_extras)
                    {
                        if (extra.m_type == "dragable_image")
                        {
                            if (m_pos.X > _x)
                            {
                                extra.m_pos.X = 0;
                            }
                            else if (_x > m_pos.X + m_pos.Width - extra.m_pos.Width)
                            {
                                extra.m_pos.X = m_pos.Width - extra.m_pos.Width;
                            }
                            else
                            {
                                extra.m_pos.X = _x - m_pos.X; 
                            }
                            extra.m_pos.Y = (m_pos.Height - extra.m_pos.Height) / 2;
                            
                        }
                    }
                }

			    // A press clears hover and the tooltip counter, so the fade restarts from zero,
			    // and plays the click sound.
			    m_pressed = true;
			    m_hovered = false;
			    m_tooltip = 0;

			    SoundPlayer.PlaySound("click.wav");
			    return true;
		    }

            // Non-slider controls are hit-tested against plain m_pos, not the extended area.
            if (m_pos.Contains(_x, _y) && m_type != "slider")
			{
			    int count = 0;
                foreach (Extras extra in m_extras)
                {
                    if (extra.m_type.ToLower() == "image")
                    {
                        if( indexOffset < 0 ) indexOffset = m_extras.IndexOf(extra);
                        count++;
                    }
                }

                if (indexOffset >= 0)
                {
                    // The click is mapped to a texel in the first image's source area. A click at
                    // (110, 105) on m_pos (100, 100) with source origin (64, 0) samples texel (74,
                    // 5). Controls without image extras skip this test and accept any point in
                    // m_pos.
                    Animation oAnim = m_textureManager.GetAnimation(this.m_extras[indexOffset].m_text);

                    Rectangle pixelRect = new Rectangle(_x - m_pos.X + oAnim.m_srcArea.X,
                                                        _y - m_pos.Y + oAnim.m_srcArea.Y,
                                                        1,
                                                        1);
                    // As in MouseMove, a texel outside the texture counts as a miss, and the lock
                    // is skipped.
                    if (pixelRect.X < 0 || pixelRect.Y < 0
                            || pixelRect.X >= m_textureManager.GetTexture(oAnim.m_textureID).m_width
                            || pixelRect.Y >= m_textureManager.GetTexture(oAnim.m_textureID).m_height)
                    {
                        return false;
                    }

                    // A single pixel is locked and read as a packed ARGB uint. The texture is
                    // unlocked before the alpha comparison, so it is released on both the hit and
                    // miss paths.
                    uint[,] pixels = (uint[,])m_textureManager.GetTexture(oAnim.m_textureID).m_texture.LockRectangle(
                        typeof(uint), 0, pixelRect, LockFlags.None, new int[] { pixelRect.Height, pixelRect.Width });

                    // An alpha below s_alphaThreshold (0..9) is treated as a transparent area and
                    // reported as a miss.
                    int alpha = System.Drawing.Color.FromArgb((int)pixels[0, 0]).A;

                    m_textureManager.GetTexture(oAnim.m_textureID).m_texture.UnlockRectangle(0);
                        
                    // Allow us to have a simple pixel perfect collision detection for the 2D engine
                    if (alpha < s_alphaThreshold)
                    {
                        return false;
                    }
                }

                if (m_type == "slider")
                {
                    if (m_pos.X > _x)
                    {
                        m_percent = 0;
                    }
                    else if (_x > m_pos.X + m_pos.Width)
                    {
                        m_percent = 100;
                    }
                    else
                    {
                        m_percent = (int)((float)(_x - m_pos.X) / m_pos.Width * 100);
                        m_percent = m_percent > 100 ? 100 : m_percent;
                        m_percent = m_percent < 0 ? 0 : m_percent;
                    }

                    foreach (Extras extra in m_extras)
                    {
                        if (extra.m_type == "dragable_image")
                        {
                            if (m_pos.X > _x)
                            {
                                extra.m_pos.X = 0;
                            }
                            else if (_x > m_pos.X + m_pos.Width - extra.m_pos.Width)
                            {
                                extra.m_pos.X = m_pos.Width - extra.m_pos.Width;
                            }
                            else
                            {
                                extra.m_pos.X = _x - m_pos.X; 
                            }
                            extra.m_pos.Y = (m_pos.Height - extra.m_pos.Height) / 2;
                            
                        }
                    }
                }

				// The listed types become pressed and consume the click. An edit consumes it
				// without being pressed, so MouseUp then returns false for it. Other types, such
				// as progress, return false even when hit.
				if(m_type == "button" || m_type == "checkbox" || m_type == "text" || m_type == "slider" || m_type == "windowbar" || m_type == "animation" || m_type == "image" || m_type == "opaqueimage" || m_type == "background")
				{
					m_pressed = true;
					m_hovered = false;
					m_tooltip = 0;
					
					SoundPlayer.PlaySound("click.wav");
					return true;
				}
				else if(m_type == "edit")
				{
					return true;
				}
			}
			return false;
		}

	    /// <summary>
	    /// mouse up
	    /// </summary>
	    /// <param name="_x"></param>
	    /// <param name="_y"></param>
	    /// <returns></returns>
		public bool MouseUp(int _x, int _y)
		{
			if(!m_visible)
				return false;

			// True is returned once per press, wherever the pointer is released, and the pressed
			// state is cleared.
			if(m_pressed)
			{
				m_pressed = false;
				return	true;
			}
			return false;
		}

	    /// <summary>
	    /// mouse move
	    /// </summary>
	    /// <param name="_x"></param>
	    /// <param name="_y"></param>
	    /// <param name="_mouseButtons"></param>
	    /// <returns></returns>
        public bool MouseMove(int _x, int _y, System.Windows.Forms.MouseButtons _mouseButtons)
		{
			if(!m_visible)
				return false;

		    // This finds the first image extra for the texel test, as in MouseDown.
		    int indexOffset = -1;
		    int count = 0;
            foreach (Extras extra in m_extras)
            {
                if (extra.m_type.ToLower() == "image")
                {
                    if( indexOffset < 0 ) indexOffset = m_extras.IndexOf(extra);
                    count++;
                }
            }

            // Need to take into account fancy/oddly offset controls.
            Rectangle realPosition = m_pos;
            // This builds the same extended area as MouseDown, used below only for slider hover.
            foreach (Extras extra in m_extras)
            {
                if (extra.m_pos.X < 0)
                    realPosition.X += extra.m_pos.X;

                if (extra.m_pos.Y < 0)
                    realPosition.Y += extra.m_pos.Y;

                if (extra.m_pos.X + extra.m_pos.Width > realPosition.Width)
                    realPosition.Width = extra.m_pos.X + extra.m_pos.Width;

                if (extra.m_pos.Y + extra.m_pos.Height > realPosition.Height)
                    realPosition.Height = extra.m_pos.Y + extra.m_pos.Height;
            }

            // While a movable control is pressed, its top-left corner is set to the cursor itself
            // rather than keeping the grab offset. A windowbar reports the move as handled without
            // changing m_pos.
            if (m_movable && m_pressed)
            {
                if(m_type == "windowbar"){
                    return true;
                }
	    		m_pos.X = _x;
		    	m_pos.Y = _y;
			    return true;
		    }
		    // For every other move, the last pointer position is recorded, even when it is outside
		    // the control.
		    m_hoveredMouse.X = _x;
			m_hoveredMouse.Y = _y;
		    // Dragging requires the left button and a press that began on the slider. The
		    // percentage is clamped only after computing: m_pos.X 100 and x 50 give -25, stored as
		    // 0. The handle is placed as in MouseDown.
		    if (m_type == "slider" && _mouseButtons == System.Windows.Forms.MouseButtons.Left && m_pressed)
		    {
		        m_percent = (int)((float)(_x - m_pos.X) / m_pos.Width * 100);
		        m_percent = m_percent > 100 ? 100 : m_percent;
		        m_percent = m_percent < 0 ? 0 : m_percent;

		        m_hovered = true;
		        foreach (Extras extra in m_extras)
		        {
		            if (extra.m_type == "dragable_image")
		            {
		                if (m_pos.X > _x)
		                {
		                    extra.m_pos.X = 0;
		                }
		                else if (_x > m_pos.X + m_pos.Width - extra.m_pos.Width)
		                {
		                    extra.m_pos.X = m_pos.Width - extra.m_pos.Width;
		                }
		                else
		                {
		                    extra.m_pos.X = _x - m_pos.X;
		                }
		                extra.m_pos.Y = (m_pos.Height - extra.m_pos.Height) / 2;
		            }
		        }
		        return true;
		    }

            // Slider hover uses the extended area, so offset handles count as part of the slider.
            if (m_type == "slider" && realPosition.Contains(_x, _y))
            {
                m_hovered = true;
                return true;
            }

            // Other controls use m_pos plus the same texel alpha test. A texel outside the texture
            // or below the threshold clears hover and the tooltip counter.
            if (m_pos.Contains(_x, _y) && m_type != "slider")
			{
                if (indexOffset >= 0)
                {
                    Animation oAnim = m_textureManager.GetAnimation(this.m_extras[indexOffset].m_text);

                    Rectangle pixelRect = new Rectangle(_x - m_pos.X + oAnim.m_srcArea.X,
                                                        _y - m_pos.Y + oAnim.m_srcArea.Y,
                                                        1,
                                                        1);

                    // As in MouseDown, the texel coordinates are checked against the texture size
                    // before locking. A pixel outside the texture counts as not hovered, and the
                    // lock is skipped.
                    if (_x - m_pos.X + oAnim.m_srcArea.X < 0 || _y - m_pos.Y + oAnim.m_srcArea.Y < 0
                            || pixelRect.X >= m_textureManager.GetTexture(oAnim.m_textureID).m_width
                            || pixelRect.Y >= m_textureManager.GetTexture(oAnim.m_textureID).m_height)
                    {
                        m_hovered = false;
                        m_tooltip = 0;
                        return false;
                    }

                    uint[,] pixels = (uint[,])m_textureManager.GetTexture(oAnim.m_textureID).m_texture.LockRectangle(
                        typeof(uint), 0, pixelRect, LockFlags.None, new int[] { pixelRect.Height, pixelRect.Width });

                    int alpha = System.Drawing.Color.FromArgb((int)pixels[0, 0]).A;

                    m_textureManager.GetTexture(oAnim.m_textureID).m_texture.UnlockRectangle(0);

                    if (alpha < s_alphaThreshold)
                    {
                        m_hovered = false;
                        m_tooltip = 0;
                        return false;
                    }
                }

				m_hovered = true;
				return true;
			}
		    // Leaving the control resets hover and the tooltip counter, so the next hover starts
		    // the fade from the beginning.
		    m_hovered = false;
            m_tooltip = 0;
			return false;
		}

    /// <summary>
    /// timer for animation and tooltip
    /// </summary>
		public void Timer()
		{
			// This counter is never reset. It gates the tooltip step below to every third call.
			timerCount++;

			if(m_blink)
			{
                m_blinkTimer++;
                // The blink counter wraps at 30, giving the 15-tick on and off halves that
                // DrawText checks.
                m_blinkTimer %= 30; // this value can be modified to make the blink faster or slower
            }

			if(m_type == "button" && m_resizeEffect)
            {
                // The resize animation only advances for buttons with the effect enabled.
                m_animatedButton.Tick();
			}

			if(m_type == "progress" && m_percent < 100)
			{
				// A progress bar fills by one percent per call no matter what else happens: from 0
				// it reaches 100 after 100 calls and stays there.
				m_percent++;
			}

			// While hovered, m_tooltip rises by one every third call. It reaches 40, the steady
			// state of the DrawText fade, after roughly 120 calls. Any call while not hovered
			// resets it to 0.
			if(m_type == "button" || m_type == "checkbox" || m_type == "slider" || m_type == "edit")
			{
				if(!m_hovered)
				{
					m_tooltip = 0;
				}
				else if(timerCount % 3 == 0)
				{
					m_tooltip++;
				}
			}

			if (m_type == "animation")
			{
				// m_animationCount increases on every call. On each tenth call, while not stopped,
				// the frame advances until it reaches the last image index and then stops. With 3
				// images, frames go 0 to 1 to 2, and the next step sets stopped.
				// m_animationStopped starts true, so frames only advance after it is set to false,
				// and the frame is not reset on stopping.
				m_animationCount++;
				if(!m_animationStopped && m_animationCount % 10 == 0){
					int count = 0;
					foreach (Extras extra in m_extras)
					{
						if (extra.m_type.ToLower() == "image")
							count++;
					}
					if(m_animationFrame < count -1){
						m_animationFrame++;
					}else{
					        m_animationStopped = true;
					}
				}
			}
		}

	}
}
