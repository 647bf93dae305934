/*
 * Hosts the whole user interface of a mahjong tile game. Initialize loads the shared texture,
 * font, colour, text, score and settings stores from one data folder and builds every screen from
 * its layout file. Draw, MouseDown, MouseUp, MouseMove, Timer and ProcessCmdKey then pass each
 * frame and input event through those screens in a fixed priority. A screen reports a click by
 * setting its m_controlPressed to a control id, which the handler here reads and then resets to
 * null. Pointer positions are divided by the scale factors so every screen works in 1280x1024
 * reference units, or 1024x768 for background art.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using DXGameBase;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;

namespace Mahjong
{
    /// <summary>
    /// Implements GameInterface. Nearly every field below stays null until Initialize receives the
    /// Direct3D device, so no drawing or input handling may run before Initialize.
    /// </summary>
    public class MahjongInterface : GameInterface
    {
        /// <summary>
        /// A relative folder, resolved against the process's current directory, that ends in a
        /// separator. File names are appended directly, as PlayMusic does; the Titles paths built
        /// further down add a separator of their own.
        /// </summary>
        private static string s_projectPath = ".." + Path.DirectorySeparatorChar + "MahjongFiles" + Path.DirectorySeparatorChar;
        private static string s_programTitle = "Brasator Mahjong";
        private static string s_version = "1.0.1";
        /// <summary>
        /// Layout files, one per screen. Each is handed to a UInterface constructor together with
        /// s_projectPath.
        /// </summary>
        private const string s_uiWin = "ui_win.txt";
        private const string s_uiHallOfFame = "ui_halloffame.txt";
        private const string s_uiLoading = "ui_loading.txt";
        private const string s_uiBackground = "ui_background.txt";
        private const string s_uiUserName = "ui_username.txt";
        private const string s_uiGame = "ui_game.txt";
        private const string s_uiOptions = "ui_options.txt";
        private const string s_uiImageManager = "ui_imagemanager.txt";
        private const string s_uiImageManagerBack = "ui_imagemanagerback.txt";
        private const string s_uiTitle = "ui_title.txt";
        private const string s_uiHelp = "ui_help.txt";
        private const string s_uiTitleBar = "ui_titlebar.txt";
        private const string s_uiTitleButtons = "ui_titlebuttons.txt";
        private const string s_uiCredits = "ui_credits.txt";
        /// <summary>
        /// Data files read by the managers, the score and settings stores, the cursor setup and
        /// PlayMusic.
        /// </summary>
        private const string s_fileTexManager = "texmanager.ini";
        private const string s_fileFontManager = "fonts.txt";
        private const string s_fileColourManager = "colours.txt";
        private const string s_fileSettings = "settings.txt";
        private const string s_fileCursors = "cursors.ini";
        private const string s_fileScores = "scores.txt";
        private const string s_fileTexts = "texts.txt";
        private const string s_fileMusic = "music.mp3";
        /// <summary>
        /// Declared const so it can serve as a case label in the game-screen switch of MouseDown.
        /// </summary>
        private const string s_newGame = "newgame";
        private string s_saveGameFileName = "MahJong_savegame.sav";

        /// <summary>
        /// Number of title panels built up front. LoadTitles puts title folder number n into
        /// m_uiTitles[n], so the Titles folder must hold no more subfolders than this.
        /// </summary>
        public const int NR_MAX_INTERFACES = 10;
        /// <summary>
        /// Range of puzzle numbers that MouseDown scans for "puzzlebutton" and "halloffame" ids.
        /// LoadGames numbers puzzles across all titles, so the total over every title must stay
        /// within this count for a puzzle to be clickable.
        /// </summary>
        public const int NR_MAX_PUZZLES = 100;
        /// <summary>
        /// Counts of the "colorselect" and "patternselect" checkboxes that the options layout is
        /// expected to hold, numbered from 1.
        /// </summary>
        public const int NR_MAX_COLOURS = 18;
        public const int NR_MAX_PATTERNS = 6;
        /// <summary>
        /// m_sx and m_sy are the window size divided by the 1280x1024 reference; the Bkg pair
        /// divides by 1024x768 instead. For a 1024x768 window, m_sx = 0.8, m_sy = 0.75, and m_sxBkg
        /// = m_syBkg = 1.
        /// </summary>
        float m_sx = 1.0f, m_sy = 1.0f, m_sxBkg = 1.0f, m_syBkg = 1.0f;
        public int m_refWidth = 1280;
        public int m_refHeight = 1024;

        public int m_refWidthBkg = 1024;
        public int m_refHeightBkg = 768;

        /// <summary>
        /// GameMaximize flips this flag. It starts true, so the first maximize click leaves full
        /// screen and shows the title bar.
        /// </summary>
        public bool m_fullScreen = true;
        /// <summary>
        /// Draw paints the custom cursor only while this is set. SetCursorIn and the maximize paths
        /// change it.
        /// </summary>
        public bool m_cursorIn = true;
        /// <summary>
        /// Timer copies m_isTooltipTest into m_isTooltip each tick. Draw shows the tooltip only
        /// while m_isTooltip is set, and otherwise clears the Tooltip statics.
        /// </summary>
        bool m_isTooltip = false;
        bool m_isTooltipTest = false;

        Device m_device;

        /// <summary>
        /// Holds the RunOnThread object started by the "buy" button.
        /// </summary>
        RunOnThread m_thread;

        /// <summary>
        /// Window rectangle exposed through GetWindowPos. Dragging the title bar in MouseMove
        /// offsets it, and MouseUp puts X and Y back to 0.
        /// </summary>
        Rectangle m_windowPos = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Window-state flags set by the title buttons and the setters, read back through the Is*
        /// getters. Close sets m_closed.
        /// </summary>
        public bool m_minimized;
        public bool m_maximized;
        public bool m_restored;
        public bool m_closed;

        /// <summary>
        /// Window size in pixels, stored by SetSize. It is the basis of all four scale factors.
        /// </summary>
        public int m_width;
        public int m_height;

        /// <summary>
        /// Created by StartGame during Initialize. Many handlers below use it without a null check,
        /// so it must exist before any input arrives.
        /// </summary>
        GameMahjong mahjong;

        /// <summary>
        /// Last raw pointer position in window pixels, stored by MouseMove. Draw divides it back
        /// into reference units to place the cursor.
        /// </summary>
        float m_mousePosX;
        float m_mousePosY;

        /// <summary>
        /// F9 toggles this. While it is set, most screens still receive the click but their button
        /// actions are skipped.
        /// </summary>
        public bool m_movable = false;

        /// <summary>
        /// Shared stores created once by Initialize and passed by ref to every UInterface and
        /// ControlText, so all screens resolve textures, fonts, colours and texts from the same
        /// instances.
        /// </summary>
        public TextureManager m_textureManager;
        public FontManager m_fontManager;
        public ColourManager m_colourManager;
        public TextsManager m_textsManager;

        public UInterface m_uiHallOfFame;
        public UInterface m_uiLoading;
        public UInterface m_uiUserName;
        public UInterface m_uiWin;
        public UInterface m_uiGame;
        public UInterface m_uiOptions;
        public UInterface m_uiHelp;
        public UInterface m_uiCredits;
        public UInterface m_uiBackground;
        public UInterface m_uiImageManager;
        public UInterface m_uiImageManagerBack;
        public UInterface m_uiTitleBar;
        public UInterface m_uiTitleButtons;

        /// <summary>
        /// Title panels. Slot i belongs to the image manager's checkbox "title"+(i+1) and holds the
        /// puzzle buttons of that title folder.
        /// </summary>
        public UInterface[] m_uiTitles;

        public Scores m_scores;
        public Settings m_settings;

        /// <summary>
        /// Created by PlayMusic once a profile is chosen, so it stays null while the loading and
        /// profile screens are shown.
        /// </summary>
        public Audio m_music;
        public Audio m_sound;
        //Interface variables
        bool m_useCustomCursor = false;
        /// <summary>
        /// Hover position from the previous title-bar move. MouseMove subtracts it from the current
        /// one to get the drag step.
        /// </summary>
        Point m_oldTitleMouse = new Point();

        public MahjongInterface()
        {

        }

        #region Window sequence
        /// <summary>
        /// Returns true only when a fixed absolute directory exists on this machine. Nothing in
        /// this class calls it.
        /// </summary>
        public bool IsDebug()
        {
            return Directory.Exists("C:\\Work.svn");
        }

        public Rectangle GetWindowPos() { return m_windowPos; }
        public void SetWindowPos(Rectangle _r) { m_windowPos = _r; }

        public bool GetCustomCursor() { return m_useCustomCursor; }
        public string GetProjectPath() { return s_projectPath; }

        /// <summary>
        /// The order of steps matters. The managers come first because CustomCursor, Tooltip and
        /// every UInterface take them. Settings must be loaded before LoadUsers and LoadTitles read
        /// the last user. The scale factors are computed from m_width and m_height, so SetSize must
        /// run first; with a zero width, m_sx is 0.
        /// </summary>
        public void Initialize(Device _device)
        {
            m_device = _device;
            m_textureManager = new TextureManager(_device, s_projectPath, s_fileTexManager);
            m_fontManager = new FontManager(_device, s_projectPath, s_fileFontManager);
            m_colourManager = new ColourManager(s_projectPath, s_fileColourManager);
            m_textsManager = new TextsManager(s_projectPath, s_fileTexts);
            m_scores = new Scores(s_projectPath, s_fileScores);
            m_settings = new Settings(s_projectPath, s_fileSettings);

            // Needs the texture manager created just above, because the cursor images are resolved
            // through it.
            CustomCursor.Init(s_projectPath, s_fileCursors, m_textureManager);

            // Each screen reads its own layout file. The managers are passed by ref, so each
            // screen is handed the fields themselves.
            m_uiHallOfFame = new UInterface(s_projectPath, s_uiHallOfFame, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiWin = new UInterface(s_projectPath, s_uiWin, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiLoading = new UInterface(s_projectPath, s_uiLoading, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiUserName = new UInterface(s_projectPath, s_uiUserName, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiGame = new UInterface(s_projectPath, s_uiGame, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiOptions = new UInterface(s_projectPath, s_uiOptions, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiImageManager = new UInterface(s_projectPath, s_uiImageManager, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiImageManagerBack = new UInterface(s_projectPath, s_uiImageManagerBack, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiBackground = new UInterface(s_projectPath, s_uiBackground, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiHelp = new UInterface(s_projectPath, s_uiHelp, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiCredits = new UInterface(s_projectPath, s_uiCredits, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);

            m_uiTitleBar = new UInterface(s_projectPath, s_uiTitleBar, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            m_uiTitleButtons = new UInterface(s_projectPath, s_uiTitleButtons, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
            // Ten panels are built from the same layout and all hidden. LoadGames later gives each
            // one the puzzles of one title folder, and ShowTitleInterface reveals one at a time.
            m_uiTitles = new UInterface[NR_MAX_INTERFACES];
            for (int i = 0; i < NR_MAX_INTERFACES; i++)
            {
                m_uiTitles[i] = new UInterface(s_projectPath, s_uiTitle, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
                m_uiTitles[i].m_visible = false;
            }

            // Must follow the manager construction, since the tooltip draws with their textures
            // and fonts.
            Tooltip.Init(m_textureManager, m_fontManager);

            // Every screen starts hidden except loading, background and the title buttons, which
            // are shown further down. The title bar appears only after leaving full screen.
            m_uiGame.m_visible = false;
            m_uiOptions.m_visible = false;
            m_uiUserName.m_visible = false;
            m_uiHallOfFame.m_visible = false;
            m_uiBackground.m_visible = false;
            m_uiWin.m_visible = false;
            m_uiHelp.m_visible = false;
            m_uiCredits.m_visible = false;

            m_uiTitleBar.m_visible = false;
            m_uiTitleButtons.m_visible = true;
            m_uiImageManager.m_visible = false;
            m_uiImageManagerBack.m_visible = false;

            // Only the title bar is made draggable; MouseMove turns its drag into a window move.
            m_uiTitleBar.m_movable = true;
            
            // Marks the screens that get SetBackgroundScale in SetInterfacesScale, which uses the
            // 1024x768-based factors.
            m_uiTitleBar.m_background = true;
            m_uiWin.m_background = true;
            m_uiUserName.m_background = true;
            m_uiHallOfFame.m_background = true;
            m_uiImageManager.m_background = true;
            m_uiImageManagerBack.m_background = true;
            m_uiBackground.m_background = true;
            m_uiCredits.m_background = true;
            m_uiHelp.m_background = true;

            // The credits and the title bar show the program title followed by its version string.
            m_uiCredits.SetControlText("programname", s_programTitle + " " + s_version);

            m_uiTitleBar.SetControlText("titlebartext", s_programTitle + " " + s_version);
            m_uiTitleButtons.Show();

            // The loading screen plays "startanim". Draw drops it once the "progress_ctrl1"
            // progress control is done, and shows the profile screen in its place.
            m_uiLoading.Show();
            m_uiLoading.StartAnimation("startanim");

            // The background, game and loading screens all get the same effect scale, colour and
            // start count of 40.
            m_uiBackground.Show();
            m_uiBackground.m_uiEffectScale = 1.0f;
            m_uiBackground.m_uiEffectColour = Color.White;
            m_uiBackground.m_uiStartCount = 40;

            m_uiGame.m_uiEffectScale = 1.0f;
            m_uiGame.m_uiEffectColour = Color.White;
            m_uiGame.m_uiStartCount = 40;

            // The profile buttons are built first. The name box is then prefilled with the last
            // user and focused, and marked as the pressed control, so that typed keys go to it
            // through ProcessCmdKey.
            LoadUsers(m_uiUserName);

            m_uiUserName.SetControlText("username1", m_settings.m_lastUser);
            m_uiUserName.SetControlFocused("username1");
            m_uiUserName.m_controlPressed = "username1";
            // Sound is enabled only when the last user's m_sound reads exactly "On"; the volume
            // comes from the same profile.
            SoundPlayer.SoundInit(s_projectPath, (m_settings.GetLastUser().m_sound == "On") ? true : false, m_settings.GetLastUser().m_soundVolume);

            // Builds the title checkboxes and puzzle panels. This writes a combined thumbnail PNG
            // into each title folder and registers it as a texture.
            LoadTitles(m_uiImageManager);
            
            m_uiLoading.m_uiEffectScale = 1.0f;
            m_uiLoading.m_uiEffectColour = Color.White;
            m_uiLoading.m_uiStartCount = 40;

            // Example: a 1920x1080 window gives m_sx = 1.5, m_sy ≈ 1.0547, m_sxBkg = 1.875 and
            // m_syBkg = 1.40625.
            m_sx = ((float)m_width / (float)m_refWidth);
            m_sy = ((float)m_height / (float)m_refHeight);
            m_sxBkg = ((float)m_width / (float)m_refWidthBkg);
            m_syBkg = ((float)m_height / (float)m_refHeightBkg);
            // Pushes the factors just computed into every screen built above.
            SetInterfacesScale();

            // StartGame creates the board object, so SetScale on mahjong can only follow it.
            StartGame(s_saveGameFileName);
            mahjong.SetScale(m_sx, m_sy);
        }
        /// <summary>
        /// Clears every colour checkbox and then ticks one. _color is zero-based while the ids are
        /// one-based: _color 3 ticks "colorselect4".
        /// </summary>
        void SetColourChecked(int _color)
        {
            for (int i = 0; i < NR_MAX_COLOURS; i++)
            {
                m_uiOptions.SetCheckbox("colorselect" + (i + 1), false);
            }
            m_uiOptions.SetCheckbox("colorselect" + (_color + 1), true);
        }
        /// <summary>
        /// Same scheme as SetColourChecked, for the pattern checkboxes: _pattern 0 ticks
        /// "patternselect1".
        /// </summary>
        void SetPatternChecked(int _pattern)
        {
            for (int i = 0; i < NR_MAX_PATTERNS; i++)
            {
                m_uiOptions.SetCheckbox("patternselect" + (i + 1), false);
            }
            m_uiOptions.SetCheckbox("patternselect" + (_pattern + 1), true);
        }
        /// <summary>
        /// Screens with background art also get the 1024x768-based factors, while the title
        /// buttons, game, options and title panels get only m_sx/m_sy. The null checks matter
        /// because m_uiLoading and m_uiUserName are set to null once they have been used.
        /// </summary>
        void SetInterfacesScale()
        {
            if (m_uiLoading != null)
            {
                m_uiLoading.SetScale(m_sx, m_sy);
                m_uiLoading.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiUserName != null)
            {
                m_uiUserName.SetScale(m_sx, m_sy);
                m_uiUserName.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiTitleBar != null)
            {
                m_uiTitleBar.SetScale(m_sx, m_sy);
                m_uiTitleBar.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiTitleButtons != null)
            {
                m_uiTitleButtons.SetScale(m_sx, m_sy);
            }
            if (m_uiGame != null)
            {
                m_uiGame.SetScale(m_sx, m_sy);
            }
            if (m_uiBackground != null)
            {
                m_uiBackground.SetScale(m_sx, m_sy);
                m_uiBackground.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiWin!=null)
            {
                m_uiWin.SetScale(m_sx, m_sy);
                m_uiWin.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiHallOfFame != null)
            {
                m_uiHallOfFame.SetScale(m_sx, m_sy);
                m_uiHallOfFame.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiOptions != null)
            {
                m_uiOptions.SetScale(m_sx, m_sy);
            }
            if (m_uiHelp != null)
            {
                m_uiHelp.SetScale(m_sx, m_sy);
                m_uiHelp.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiCredits != null)
            {
                m_uiCredits.SetScale(m_sx, m_sy);
                m_uiCredits.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiImageManager != null)
            {
                m_uiImageManager.SetScale(m_sx, m_sy);
                m_uiImageManager.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            if (m_uiImageManager != null)
            {
                m_uiImageManagerBack.SetScale(m_sx, m_sy);
                m_uiImageManagerBack.SetBackgroundScale(m_sxBkg, m_syBkg);
            }
            for (int i = 0; i < NR_MAX_INTERFACES; i++)
            {
                if (m_uiTitles[i] != null)
                {
                    m_uiTitles[i].SetScale(m_sx, m_sy);
                }
            }
        }
        #endregion
        #region Getters Setters
        public void SetMinimized(bool _minimized) { m_minimized = _minimized; }
        public void SetMaximized(bool _maximized) { m_maximized = _maximized; }
        public void SetRestored(bool _restored) { m_restored = _restored; }
        public bool IsMinimized() { return m_minimized; }
        public bool IsMaximized() { return m_maximized; }
        public bool IsRestored() { return m_restored; }
        public bool IsClosed() { return m_closed; }
        #endregion
        /// <summary>
        /// Pauses the board and greys the game screen. While it is greyed, MouseDown and MouseMove
        /// skip the game screen's buttons, until a click on the board reports the game unpaused.
        /// </summary>
        public void Minimize()
        {
            if (mahjong != null)
                mahjong.m_paused = true;
            if (m_uiGame != null)
            {
                m_uiGame.m_grayed = true;
            }
        }
        #region Interface Methods
        /// <summary>
        /// Always hands the host the default arrow; the custom cursor image is painted by Draw
        /// instead.
        /// </summary>
        public System.Windows.Forms.Cursor GetCursor()
        {
            return System.Windows.Forms.Cursors.Default;
        }
        /// <summary>
        /// Builds one TempGraphics per frame, scaled by m_sx/m_sy, so that every screen draws in
        /// reference units. Screens are painted back to front: background, board, loading, profile,
        /// game screen, image manager, title panels, hall of fame, win, options, help, credits,
        /// title bar, title buttons, tooltip and cursor. Each later one covers the earlier ones.
        /// FlushBuffer then sends the whole frame to the sprite.
        /// </summary>
        public void Draw(Sprite _sprite)
        {
            TempGraphics tempGraphics = new TempGraphics();
            tempGraphics.TransformScaleDX(m_sx, m_sy, 1);

            {
                if (m_uiBackground != null)
                {
                    m_uiBackground.Draw(tempGraphics);
                }
                if (mahjong != null)
                {
                    if (mahjong.m_visible)
                    {
                        mahjong.Paint(tempGraphics);
                    }
                }
                if (m_uiLoading != null)
                {
                    m_uiLoading.Draw(tempGraphics);
                    // The switch from loading to profile choice happens here, once per run.
                    // m_uiLoading is set to null, so this block and every other use of it are
                    // skipped from then on.
                    if (m_uiLoading.m_visible && m_uiLoading.IsProgressDone("progress_ctrl1"))
                    {
                        m_uiLoading.m_visible = false;
                        m_uiLoading = null;
                        m_uiUserName.Show();
                        SoundPlayer.PlaySound("open.wav");
                    }
                }
                if (m_uiUserName != null)
                {
                    m_uiUserName.Draw(tempGraphics);
                }
                if (m_uiGame != null)
                {
                    m_uiGame.Draw(tempGraphics);
                }
                if (m_uiImageManagerBack != null)
                {
                    m_uiImageManagerBack.Draw(tempGraphics);
                }
                if (m_uiImageManager != null)
                {
                    m_uiImageManager.Draw(tempGraphics);
                }
                // Only visible title panels are drawn, which in practice is the one
                // ShowTitleInterface opened.
                for (int i = 0; i < NR_MAX_INTERFACES; i++)
                {
                    if (m_uiTitles != null && m_uiTitles[i] != null && m_uiTitles[i].m_visible)
                    {
                        m_uiTitles[i].Draw(tempGraphics);
                    }
                }
                if (m_uiHallOfFame != null)
                {
                    m_uiHallOfFame.Draw(tempGraphics);
                }
                if (m_uiWin != null)
                {
                    m_uiWin.Draw(tempGraphics);
                }
                if (m_uiOptions != null)
                {
                    m_uiOptions.Draw(tempGraphics);
                }
                if (m_uiHelp != null)
                {
                    m_uiHelp.Draw(tempGraphics);
                }
                if (m_uiCredits != null)
                {
                    m_uiCredits.Draw(tempGraphics);
                }
                // The title bar and title buttons are used without a null check; they exist once
                // Initialize has run.
                if (m_uiTitleBar.m_visible)
                {
                    m_uiTitleBar.Draw(tempGraphics);
                }
                if (m_uiTitleButtons.m_visible)
                {
                    m_uiTitleButtons.Draw(tempGraphics);
                }
                if (m_isTooltip)
                {
                    Tooltip.Draw(tempGraphics, m_sx, m_sy);
                }
                else
                {
                    // With no tooltip active, the shared tooltip text and counters are cleared
                    // every frame, so a new hover starts from zero.
                    Tooltip.s_tooltipString = "";
                    Tooltip.s_tooltipStartCount = 0;
                    Tooltip.s_foundTooltip = false;
                }
                if (m_cursorIn)
                {
                    // The raw pointer is divided by the scale because the TempGraphics transform
                    // multiplies it back. With m_sx = 1.5, a pointer at x = 900 becomes 600 and is
                    // drawn at 900 again.
                    CustomCursor.Draw(tempGraphics, m_mousePosX / m_sx, m_mousePosY / m_sy, 0);
                }

                tempGraphics.FlushBuffer(_sprite);
            }
        }
        /// <summary>
        /// Creates the board object, hidden and not yet loaded with a layout. Its area is given in
        /// reference units and spans x 146 to 1254 and y 70 to 1004, inside the 1280x1024 frame.
        /// The argument is not read in this body.
        /// </summary>
        private void StartGame(string _savedGame)
        {
            GameMahjong _gameMahjong = new GameMahjong(s_projectPath, "", m_textureManager, m_device);
            _gameMahjong.m_visible = false;
            _gameMahjong.m_area = new Rectangle(146, 70, 1108, 934);
            mahjong = _gameMahjong;
        }
        /// <summary>
        /// Converts the click into reference units, both for the screens (m_sx/m_sy) and for the
        /// title bar (Bkg factors). The screens are then tried from top to bottom, and a handler
        /// that acts on its click returns, so an open dialog keeps the click from the screens
        /// beneath it. Example: with m_sx = 1.5 and m_sy = 1.25, a click at (900, 500) becomes
        /// (600, 400).
        /// </summary>
        public void MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int mousex = (int)((float)e.X / m_sx), mousey = (int)((float)e.Y / m_sy);
            int mousexbkg = (int)((float)e.X / m_sxBkg), mouseybkg = (int)((float)e.Y / m_syBkg);
            // A right click always asks the board for a hint at that spot, before any screen sees
            // it.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                mahjong.Hint(mousex, mousey);
                return;
            }
            // The title buttons come first, so minimize, maximize and close work above every other
            // screen. Any press in this screen is consumed, even one on a control outside the
            // switch.
            if (m_uiTitleButtons != null && m_uiTitleButtons.m_visible)
            {
                m_uiTitleButtons.MouseDown(mousex, mousey);
                if (m_uiTitleButtons.m_controlPressed != null)
                {
                    switch (m_uiTitleButtons.m_controlPressed)
                    {
                        case "gameminimize":
                            m_uiTitleButtons.m_controlPressed = null;
                            GameMinimize();
                            return;
                        case "gamemaximize":
                            GameMaximize();
                            m_uiTitleButtons.m_controlPressed = null;
                            return;
                        case "gameclose":
                            m_uiTitleButtons.m_controlPressed = null;
                            GameClose();
                            return;
                        default:
                            break;
                    }
                    m_uiTitleButtons.m_controlPressed = null;
                    return;
                }
            }
            // While options is open, every click first copies both sliders into the profile. The
            // sound volume is applied at once; the music volume only while the music is playing.
            if (m_uiOptions != null && m_uiOptions.m_visible)
            {
                m_uiOptions.MouseDown(mousex, mousey);
                m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");
                SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);
                m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2");
                // The DirectX Audio volume runs from -10000 (silent) to 0 (full), in hundredths of
                // a decibel. The slider value is scaled by 100, so 0 gives -10000, 50 gives -5000
                // and 100 gives 0.
                int volume = -(10000 - 100 * m_settings.GetLastUser().m_musicVolume);
                if (m_music != null && m_music.Playing)
                {
                    // Slider value 0 gives exactly -10000, which is raised to -9999 here before it
                    // is applied.
                    if (volume <= -10000) { volume = -9999; }
                    m_music.Volume = volume;
                }
                // In move mode (F9) the option buttons are ignored; the click reached the screen
                // only so its controls can be dragged.
                if (!m_movable)
                {
                    
                    // Colour button "colorselect"+(i+1) rebuilds the background from colour i and
                    // the profile's current pattern. Example: colour 5 with pattern 2 calls
                    // ChangeBackground with 5 and "pattern3select1".
                    for (int i = 0; i < NR_MAX_COLOURS; i++)
                    {
                        if (m_uiOptions.m_controlPressed == "colorselect" + (i + 1))
                        {
                            m_textureManager.ChangeBackground(m_device, i, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");

                            m_settings.m_users[m_settings.m_lastUser].m_colorSelected = i;
                            SetColourChecked(i);
                            m_uiOptions.m_controlPressed = null;
                            
                            return;
                        }
                    }
                    // Pattern button "patternselect"+(i+1) keeps the profile's current colour and
                    // builds the pattern name from i. Example: i = 0 gives "pattern1select1".
                    for (int i = 0; i < NR_MAX_PATTERNS; i++)
                    {
                        if (m_uiOptions.m_controlPressed == "patternselect" + (i + 1))
                        {
                            m_textureManager.ChangeBackground(m_device,  m_settings.GetLastUser().m_colorSelected, "pattern" + (i + 1) + "select1");

                            m_settings.m_users[m_settings.m_lastUser].m_patternSelected = i;
                            SetPatternChecked(i);
                            m_uiOptions.m_controlPressed = null;
                         
                            return;
                        }
                    }
                    // The three difficulty checkboxes are kept mutually exclusive by hand. The
                    // profile stores the choice as the string "Easy", "Medium" or "Hard", which
                    // InitUserSettings reads back.
                    switch (m_uiOptions.m_controlPressed)
                    {
                        case "difficultyeasy":
                            m_settings.m_users[m_settings.m_lastUser].m_difficulty = "Easy";
                            m_uiOptions.SetCheckbox("difficultyeasy", true); 
                            m_uiOptions.SetCheckbox("difficultymedium", false);
                            m_uiOptions.SetCheckbox("difficultyhard", false);
                            m_uiOptions.m_controlPressed = null;
                            return;
                        case "difficultymedium":
                            m_settings.m_users[m_settings.m_lastUser].m_difficulty = "Medium";
                            m_uiOptions.SetCheckbox("difficultyeasy", false);
                            m_uiOptions.SetCheckbox("difficultymedium", true);
                            m_uiOptions.SetCheckbox("difficultyhard", false);
                            m_uiOptions.m_controlPressed = null;
                            return;
                        case "difficultyhard":
                            m_settings.m_users[m_settings.m_lastUser].m_difficulty = "Hard";
                            m_uiOptions.SetCheckbox("difficultyeasy", false);
                            m_uiOptions.SetCheckbox("difficultymedium", false);
                            m_uiOptions.SetCheckbox("difficultyhard", true);
                            m_uiOptions.m_controlPressed = null;
                            return;
                        // Flips the profile's m_sound between "On" and "Off". Turning it off also
                        // stops m_sound, if it is playing, and every SoundPlayer sound.
                        case "sound":
                            if (m_settings.GetLastUser().m_sound == "On")
                            {
                                m_settings.GetLastUser().m_sound = "Off";
                                if (m_sound != null && m_sound.Playing)
                                {
                                    m_sound.Stop();
                                }
                                SoundPlayer.SoundsStop();
                            }
                            else
                                m_settings.GetLastUser().m_sound = "On";
                            SoundPlayer.EnableSound(m_settings.GetLastUser().m_sound == "On");
                            // The sound box is drawn ticked when the sound is Off and unticked
                            // when it is On.
                            m_uiOptions.SetCheckbox("sound", m_settings.GetLastUser().m_sound == "On" ? false : true);
                            m_uiOptions.m_controlPressed = null;
                            return;
                        // Flips the profile's m_music and pauses or resumes m_music to match.
                        // Options can only be opened from the game screen, which shows after a
                        // profile is chosen and PlayMusic has run.
                        case "music":
                            if (m_settings.GetLastUser().m_music == "On")
                            {
                                m_settings.GetLastUser().m_music = "Off";
                                m_music.Pause();
                            }
                            else
                            {
                                m_settings.GetLastUser().m_music = "On";
                                m_music.Play();
                            }
                            m_uiOptions.SetCheckbox("music", m_settings.GetLastUser().m_music == "On" ? false : true);
                            m_uiOptions.m_controlPressed = null;
                            
                            return;
                        // Closing options applies the sliders the same way the top of this block
                        // does, so the last slider position is kept.
                        case "exitoptions":
                            m_uiOptions.Close();
                            m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");
                            SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);
                            m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2");
                            {
                                volume = -(10000 - 100 * m_settings.GetLastUser().m_musicVolume);
                                // This test raises only values below -10000; slider value 0 gives
                                // exactly -10000, which this path leaves as is.
                                if (volume < -10000) { volume = -9999; }
                                if (m_music != null && m_music.Playing)
                                {
                                    m_music.Volume = volume;
                                }
                            }

                           m_uiOptions.m_controlPressed = null;

                            return;
                        default:
                            m_uiOptions.m_controlPressed = null;
                            break;
                    }

                }
                // Options acts as a modal dialog: while it stays open, no click reaches the
                // screens below.
                if (m_uiOptions.m_visible == true)
                    return;
            }            
            // Credits and help react only to their OK buttons. Any other press is cleared and the
            // click goes on to the handlers below.
            if (m_uiCredits != null && m_uiCredits.m_visible)
            {
                m_uiCredits.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiCredits.m_controlPressed)
                    {
                        case "ok_credits":
                            m_uiCredits.Close();
                            m_uiCredits.m_controlPressed = null;
                            return;
                       
                        default:
                            break;
                    }
                    m_uiCredits.m_controlPressed = null;
                }
            }   
            if (m_uiHelp != null && m_uiHelp.m_visible)
            {
                m_uiHelp.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiHelp.m_controlPressed)
                    {
                        case "ok_help":
                            m_uiHelp.Close();
                            m_uiHelp.m_controlPressed = null;
                            return;
                       
                        default:
                            break;
                    }
                    m_uiHelp.m_controlPressed = null;
                }
            }            
            // While the hall of fame is open, every click ends in this block. Deleting clears the
            // current board's score list, writes it back to that list's own file and refreshes the
            // table.
            if (m_uiHallOfFame != null && m_uiHallOfFame.m_visible)
            {
                m_uiHallOfFame.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiHallOfFame.m_controlPressed)
                    {
                        case "deletescores":
                            mahjong.m_scores.Clear();
                            mahjong.m_scores.Save("", mahjong.m_scores.m_fileName);
                            m_uiHallOfFame.InitScores(mahjong.m_scores);
                            m_uiHallOfFame.m_controlPressed = null;
                            return;
                        case "ok_score":
                            m_uiHallOfFame.Close();
                            m_uiHallOfFame.m_controlPressed = null;
                            return;
                        default:
                            break;
                    }
                    m_uiHallOfFame.m_controlPressed = null;
                }
                return;
            }
            // The win screen also ends every click here. Its OK button closes it and opens the
            // hall of fame, which MouseUp already filled with the updated scores.
            if (m_uiWin != null && m_uiWin.m_visible)
            {
                m_uiWin.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiWin.m_controlPressed)
                    {
                        case "ok_win":
                            m_uiWin.Close();
                            m_uiHallOfFame.Show();
                            m_uiWin.m_controlPressed = null;
                            return;
                        default:
                            break;
                    }
                    m_uiHallOfFame.m_controlPressed = null;
                }
                return;
            }
            // The game screen's buttons act only while it is visible and not greyed, meaning not
            // paused or minimized.
            if (m_uiGame != null && m_uiGame.m_visible && !m_uiGame.m_grayed)
            {                
                m_uiGame.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiGame.m_controlPressed)
                    {
                        case s_newGame:
                            mahjong.GenerateLevel(0);
                            m_uiGame.m_controlPressed = null;
                            return;
                        case "autosolve":
                            mahjong.Autosolve(2);
                            m_uiGame.m_controlPressed = null;
                            return;
                        // Pausing greys the screen, ticks the pause box and pauses the board. The
                        // board handler at the end of MouseDown clears the grey once the board
                        // reports that it is running again.
                        case "gamepause":
                            m_uiGame.m_grayed = !m_uiGame.m_grayed;
                            m_uiGame.SetCheckbox("gamepause", true);
                            mahjong.Pause();
                            m_uiGame.m_controlPressed = null;
                            return;
                        case "undo":
                            m_uiGame.m_controlPressed = null;                            
                            return;
                        case "hint":
                            mahjong.MenuHint();
                            m_uiGame.m_controlPressed = null;
                            return;
                        // Starts RunOnThread with a fixed web address and keeps the object in
                        // m_thread.
                        case "buy":
                            m_uiGame.m_controlPressed = null;
                            string url = "http://www.BrasaTor.example/mahjong";                            
                            m_thread = new RunOnThread(url);
                            return;
                        case "help":
                            m_uiGame.m_controlPressed = null;
                            m_uiHelp.Show();
                            return;
                        case "credits":
                            m_uiGame.m_controlPressed = null;
                            m_uiCredits.Show();
                            return;
                        // Shows the table of the layout being played: its game file with the
                        // extension swapped, so that ".../turtle.lay" reads ".../turtle.dat". This
                        // table is not assigned to mahjong.m_scores.
                        case "halloffame":
                            Scores _scores = new Scores("", Path.ChangeExtension(mahjong.m_gameFile, ".dat"));
                            m_uiHallOfFame.InitScores(_scores);
                            m_uiHallOfFame.Show();
                            m_uiGame.m_controlPressed = null;
                            return;
                        case "gameoptions":
                            m_uiOptions.Show();
                            m_uiGame.m_controlPressed = null;
                            return;
                        // Going back hides the board, closes the game screen and reopens the
                        // picker on the title whose checkbox is ticked.
                        case "exitmenu":
                            mahjong.m_visible = false;
                            m_uiGame.Close();
                            m_uiImageManager.Show();
                            m_uiImageManagerBack.Show();
                            ShowTitleInterface(GetActiveTitle());
                            m_uiGame.m_controlPressed = null;
                            return;
                        default:
                            m_uiGame.m_controlPressed = null;
                            break;
                    }
                }
            }
            // The title bar works in background units. A press on "titlebar" is consumed here, and
            // the drag itself is carried out in MouseMove.
            if (m_uiTitleBar != null && m_uiTitleBar.m_visible)
            {
                m_uiTitleBar.MouseDown(mousexbkg, mouseybkg);
                if (m_uiTitleBar.m_controlPressed != null)
                {
                    switch (m_uiTitleBar.m_controlPressed)
                    {
                        case "titlebar":
                            m_uiTitleBar.m_controlPressed = null;
                            return;
                        default:
                            break;
                    }
                }
            }

            // In the title picker, "exitmenu" closes the program through Close. A title checkbox
            // switches panels only when its box reads unticked after the screen has handled the
            // click.
            if (m_uiImageManager != null && m_uiImageManager.m_visible)
            {
                m_uiImageManager.MouseDown(mousex, mousey);
                switch (m_uiImageManager.m_controlPressed)
                {
                    case "exitmenu":
                        Close();
                        m_uiImageManager.m_controlPressed = null;
                        return;
                    default:
                        if (!m_movable)
                        {
                            for (int i = 0; i < NR_MAX_INTERFACES; i++)
                            {

                                if (m_uiImageManager.m_controlPressed == "title" + (i + 1))
                                {
                                    if (m_uiImageManager.GetCheckboxState("title" + (i + 1)) == false)
                                    {
                                        ShowTitleInterface(i);
                                    }
                                    
                                    m_uiImageManager.m_controlPressed = null;
                                    return;
                                }
                            }
                        }
                        
                        break;
                }
            }

            // Buttons on the open title panel. "halloffame"+n opens the score table of puzzle n;
            // "puzzlebutton"+n starts it. n is the number given by LoadGames, which counts across
            // titles.
            for (int i = 0; i < NR_MAX_INTERFACES; i++)
            {
                if (m_uiTitles[i].m_visible)
                {
                    m_uiTitles[i].MouseDown(mousex, mousey);
                    for (int j = 0; j < NR_MAX_PUZZLES; j++)
                    {
                        if (m_uiTitles[i].m_controlPressed == "halloffame" + (j + 1))
                        {
                            // The path has the form Titles\<title folder>\<button text>, with the
                            // extension changed to .dat: the layout's table beside its .lay file.
                            string _score = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (i + 1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j + 1));
                            Scores _scores = new Scores("", Path.ChangeExtension(_score, ".dat")); 
                            // The selected table becomes the board's current one, so the next win
                            // is recorded into this puzzle's list.
                            mahjong.m_scores = _scores;
                            m_uiHallOfFame.InitScores(_scores);
                            m_uiHallOfFame.Show();
                            m_uiTitles[i].m_controlPressed = null;
                            return;
                        }
                    }
                    for (int j = 0; j < NR_MAX_PUZZLES; j++)
                    {
                        if (m_uiTitles[i].m_controlPressed == "puzzlebutton" + (j + 1))
                        {
                            // The button text is the lowercase .thb file name that LoadGames
                            // stored, so swapping the extension finds the layout next to it:
                            // "turtle.thb" gives "turtle.lay".
                            string gameFile = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (i + 1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j + 1));
                            mahjong.Load(Path.ChangeExtension(gameFile, ".lay"));
                            mahjong.Shuffle(8, 8, 5);
                            mahjong.GenerateLevel(0);
                            // Starting a puzzle reapplies the profile's colour and pattern
                            // background, closes the picker, the image manager background and the
                            // panel, hides the title bar status, and reveals the game screen and
                            // the board.
                            m_textureManager.ChangeBackground(m_device, m_settings.GetLastUser().m_colorSelected, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");
                            m_uiImageManager.Close();
                            m_uiImageManagerBack.Close();
                            m_uiTitles[i].Close();
                            m_uiTitleBar.HideControl("titlebarstatus");
                            m_uiGame.Show();
                            mahjong.m_visible = true;
                            m_uiTitles[i].m_controlPressed = null;
                            return;
                        }
                    }
                    // Any other press on the panel is dropped, so it is not acted on at the next
                    // click.
                    m_uiTitles[i].m_controlPressed = null;
                }
            }

            if (m_uiUserName != null && m_uiUserName.m_visible)
            {
                m_uiUserName.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    // Profiles are walked in the dictionary's order with a running index. This is
                    // the same walk that LoadUsers uses, so "users"+(index+1) here names the same
                    // profile it built.
                    Dictionary<string, Settings.User>.Enumerator myEnum = m_settings.m_users.GetEnumerator();
                    int index = 0;
                    while (myEnum.MoveNext())
                    {
                        if (m_uiUserName.m_controlPressed == "users" + (index + 1))
                        {
                            // The profile becomes the last user and is passed to AddUser. The
                            // profile screen is then closed and set to null, so it never handles
                            // input again; the picker opens, the profile's options are applied,
                            // the first title is shown and the music starts.
                            m_settings.m_lastUser = m_uiUserName.GetControlText("users" + (index + 1));
                            m_settings.AddUser(m_settings.m_lastUser);
                            
                            m_uiUserName.Close();
                            m_uiUserName.m_controlPressed = null;
                            m_uiUserName = null;
                            m_uiImageManager.Show();
                            m_uiImageManagerBack.Show();

                            InitUserSettings();
                            mahjong.m_userName = m_settings.m_lastUser;
                            ShowTitleInterface(0);
                            PlayMusic();
                            return;
                        }
                        else
                            if (m_uiUserName.m_controlPressed == "usersdelete" + (index + 1))
                            {
                                // A profile whose shown text is "user" is never deleted. Any other
                                // is removed, and the list is rebuilt so the numbers close up:
                                // deleting "users2" of three turns the third profile into
                                // "users2".
                                string userDeletion = m_uiUserName.GetControlText("users" + (index + 1));
                                if (userDeletion != "user")
                                {
                                    m_settings.RemoveUser(userDeletion);
                                    m_uiUserName.RemoveControl("users" + (index + 1));
                                    m_uiUserName.RemoveControl("usersdelete" + (index + 1));
                                    RestoreUserControls(m_uiUserName);
                                }
                                m_uiUserName.m_controlPressed = null;
                                return;
                            }
                        index++;
                    }
                    switch (m_uiUserName.m_controlPressed)
                    {
                        // OK adds the typed name as a profile unless it is null or empty, then
                        // follows the same path as picking a listed profile. The board's user name
                        // comes from GetLastUser.
                        case "ok_username":
                            m_uiUserName.m_controlPressed = null;
                            string userName = m_uiUserName.GetControlText("username1");
                            if (userName != null && userName != "")
                                m_settings.AddUser(userName);

                            m_uiUserName.Close();
                            m_uiUserName = null;                            
                            m_uiImageManager.Show();
                            m_uiImageManagerBack.Show();

                            InitUserSettings();
                            mahjong.m_userName = m_settings.GetLastUser().m_userName;
                            ShowTitleInterface(0);
                            PlayMusic();
                            return;
                        default:
                            break;
                    }
                }
            }
            
            if (m_uiHallOfFame != null && m_uiHallOfFame.m_visible)
            {
                m_uiHallOfFame.MouseDown(mousex, mousey);
                if (!m_movable)
                {
                    switch (m_uiHallOfFame.m_controlPressed)
                    {
                        case "deletescores":
                            mahjong.m_scores.Clear();
                            m_uiHallOfFame.InitScores(mahjong.m_scores);
                            m_uiHallOfFame.m_controlPressed = null;
                            return;
                        case "ok_score":
                            m_uiHallOfFame.Close();
                            m_uiHallOfFame.m_controlPressed = null;
                            return;
                        default:
                            break;
                    }
                    m_uiHallOfFame.m_controlPressed = null;
                }
                return;
            }
            

            // The board is reached only when no screen above has consumed the click and options is
            // closed. It receives the click in reference units together with the button.
            if (!m_uiOptions.m_visible)
            {
                mahjong.MouseDown(mousex, mousey, e.Button);  

                if(!mahjong.m_paused)
                {
                    m_uiGame.m_grayed = false;
                    m_uiGame.SetCheckbox("gamepause", false);
                }
                // With no tiles left, the elapsed game time is offered to the score list.
                // GetHighScore returns a place of 0 or more when the time qualifies, and the hall
                // of fame is shown either way.
                if (mahjong.GetGameTiles() == 0)
                {
                    if (mahjong.m_scores != null)
                    {
                        int pos = mahjong.m_scores.GetHighScore(mahjong.GetGameTime());
                        if (pos >= 0)
                        {
                            mahjong.m_scores.SetScore(pos, mahjong.GetGameTime(), mahjong.m_userName);
                        }
                        m_uiHallOfFame.InitScores(mahjong.m_scores);
                        m_uiHallOfFame.Show();
                    }
                }
            }
        }
        /// <summary>
        /// Releases go to most screens whether or not they are visible. This ends slider and button
        /// drags even when the pointer has moved off the control.
        /// </summary>
        public void MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int mousex = (int)((float)e.X / m_sx), mousey = (int)((float)e.Y / m_sy);
            int mousexbkg = (int)((float)e.X / m_sxBkg), mouseybkg = (int)((float)e.Y / m_syBkg);
            if (m_uiTitleButtons != null && m_uiTitleButtons.m_visible)
                m_uiTitleButtons.MouseUp(mousex, mousey);
            if (m_uiGame != null)
            {
                    m_uiGame.MouseUp(mousex, mousey);
            }
            // Releasing the title bar sets the window position back to 0,0 and puts the bar's
            // three controls back in their fixed places.
            if (m_uiTitleBar != null && m_uiTitleBar.m_visible)
            {
                    m_uiTitleBar.MouseUp(mousexbkg, mouseybkg);
                    m_windowPos.X = 0;
                    m_windowPos.Y = 0;

                    m_uiTitleBar.SetControlPos("titlebar", 0, 0);
                    m_uiTitleBar.SetControlPos("titlebartext", 0, 0);
                    m_uiTitleBar.SetControlPos("titlebarstatus", 8, 0); 
            }
            if (m_uiOptions != null)
                m_uiOptions.MouseUp(mousex, mousey);
            if (m_uiUserName != null)
                m_uiUserName.MouseUp(mousex, mousey);
            if (m_uiHallOfFame != null)
                m_uiHallOfFame.MouseUp(mousex, mousey);
            if (m_uiHelp != null)
            {
                m_uiHelp.MouseUp(mousex, mousey);
            }
            if (m_uiCredits != null)
            {
                m_uiCredits.MouseUp(mousex, mousey);
            }
            if (mahjong != null && mahjong.m_visible)
            {
                mahjong.MouseUp(mousex, mousey);
                // Completing a board records its score. When GetHighScore finds a place, the score
                // is stored and saved to the layout's .dat file under s_projectPath; the win
                // screen then plays "winanim" and waits for OK.
                if (mahjong.GameCompleted())
                {
                    int pos = mahjong.m_scores.GetHighScore(mahjong.GetGameScore());
                    if (pos >= 0)
                    {
                        mahjong.m_scores.SetScore(pos, mahjong.GetGameScore(), mahjong.m_userName);
                        mahjong.m_scores.Save(s_projectPath, Path.ChangeExtension(mahjong.m_gameFile, ".dat"));
                    }
                    m_uiHallOfFame.InitScores(mahjong.m_scores);
                    m_uiWin.StartAnimation("winanim");
                    m_uiWin.Show();
                }
            }
        }
        /// <summary>
        /// Stores the raw pointer for Draw, then gives the move to the first screen that claims it.
        /// Open dialogs take every move, so the screens below them get no hover.
        /// </summary>
        public void MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            m_mousePosX = e.X; m_mousePosY = e.Y;
            int mousex = (int)((float)e.X / m_sx), mousey = (int)((float)e.Y / m_sy);
            int mousexbkg = (int)((float)e.X / m_sxBkg), mouseybkg = (int)((float)e.Y / m_syBkg);

            if (m_uiTitleButtons != null && m_uiTitleButtons.m_visible && !m_uiTitleButtons.m_closing)
            {
                
                if (m_uiTitleButtons.MouseMove(mousex, mousey, e.Button))
                {
                    return;
                }

            }
            if (m_uiTitleBar != null && m_uiTitleBar.m_visible && !m_uiTitleBar.m_closing)
            {
                // A title-bar drag moves the window by the change in hover position since the last
                // move, then puts the bar's controls back at their origin. Example: a hover moving
                // from (100, 10) to (130, 12) adds 30 to X and 2 to Y.
                if (m_uiTitleBar.MouseMove(mousexbkg, mouseybkg, e.Button) && m_uiTitleBar.GetControlVisible("titlebar"))
                {
                    m_windowPos = m_uiTitleBar.GetControlPos("titlebar");
                    m_windowPos.X += m_uiTitleBar.m_hoveredMouse.X - m_oldTitleMouse.X;
                    m_windowPos.Y += m_uiTitleBar.m_hoveredMouse.Y - m_oldTitleMouse.Y;

                    m_oldTitleMouse.X = m_uiTitleBar.m_hoveredMouse.X; m_oldTitleMouse.Y = m_uiTitleBar.m_hoveredMouse.Y;
                    m_uiTitleBar.SetControlPos("titlebar", 0, 0);
                    m_uiTitleBar.SetControlPos("titlebartext", 0, 0);
                    m_uiTitleBar.SetControlPos("titlebarstatus", 8, 0);
                    return;
                }
            }
            if (m_uiOptions != null && m_uiOptions.m_visible && !m_uiOptions.m_closing)
            {
                // Options takes every move while it is open. Only a left-button drag that the
                // screen reports as handled rereads and applies the sliders.
                if (m_uiOptions.MouseMove(mousex, mousey, e.Button) && e.Button == MouseButtons.Left)
                {
                    m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");
                    SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);
                    m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2"); 
                    {
                       int volume= -(10000 - 100 * m_settings.GetLastUser().m_musicVolume);
                            
                       if (m_music != null && m_music.Playing)
                       {
                           if (volume < -10000) { volume = -9999; }
                           m_music.Volume = volume;
                       }
                    }
                }
                return;
            }
            if (m_uiHelp != null && m_uiHelp.m_visible && !m_uiHelp.m_closing)
            {
                m_uiHelp.MouseMove(mousex, mousey, e.Button);
                return;
            }
            if (m_uiCredits != null && m_uiCredits.m_visible && !m_uiCredits.m_closing)
            {
                m_uiCredits.MouseMove(mousex, mousey, e.Button);
                return;
            }
            if (m_uiHallOfFame != null && m_uiHallOfFame.m_visible && !m_uiHallOfFame.m_closing)
            {
                m_uiHallOfFame.MouseMove(mousex, mousey, e.Button);
                return;
            }
            if (m_uiWin != null && m_uiWin.m_visible && !m_uiWin.m_closing)
            {
                m_uiWin.MouseMove(mousex, mousey, e.Button);
                return;
            }
            // The game screen gets hover only while not greyed; if it handles the move, the
            // picker, panels and board get nothing.
            if (m_uiGame != null && m_uiGame.m_visible && !m_uiGame.m_grayed && !m_uiGame.m_closing)
            {               
                if (m_uiGame.MouseMove(mousex, mousey, e.Button))
                {
                    return;
                }
            }
            if(m_uiImageManager != null && m_uiImageManager.m_visible && !m_uiImageManager.m_closing)
            {
                if(m_uiImageManager.MouseMove(mousex, mousey, e.Button))
                {
                    return;
                }
            }
            // Every visible title panel gets the move, and then the profile screen and the board,
            // without stopping in between.
            if(m_uiTitles != null)
            {
                for (int i = 0; i < NR_MAX_INTERFACES; i++)
                {
                    if (m_uiTitles[i].m_visible && !m_uiTitles[i].m_closing)
                    {                       
                        m_uiTitles[i].MouseMove(mousex, mousey, e.Button);
                    }
                }
            }

            if (m_uiUserName != null)
            {
                m_uiUserName.MouseMove(mousex, mousey, e.Button);
            }
            if (mahjong != null && mahjong.m_visible)
            {
                mahjong.MouseMove(mousex, mousey, e.Button);
            }
        }

        /// <summary>
        /// Runs once per timer tick. The clock text has no zero padding: 1 hour 5 minutes 7 seconds
        /// reads "time 1h 5 : 7". The board and each screen then advance by one tick, and finally
        /// the tooltip state is rebuilt.
        /// </summary>
        public void Timer()
        {
            TimeSpan _elapsedTime = mahjong.GetTime();
            if (mahjong.m_visible)
                m_uiGame.SetControlText("timer1", "time " + _elapsedTime.Hours + "h " + _elapsedTime.Minutes + " : " + _elapsedTime.Seconds);
            if(mahjong != null && mahjong.m_visible)
                mahjong.Timer();
            if (m_uiTitleBar != null)
                m_uiTitleBar.Timer();
            if (m_uiTitleButtons != null)
                m_uiTitleButtons.Timer();
            if (m_uiLoading != null)
            {
                m_uiLoading.Timer();
            }
            if (m_uiUserName != null)
            {
                m_uiUserName.Timer();
            }
            // These screens are ticked without a null check; they are never set to null after
            // Initialize.
            m_uiImageManager.Timer();
            m_uiImageManagerBack.Timer();
            for (int i = 0; i < NR_MAX_INTERFACES; i++)
            {
                if (m_uiTitles[i].m_visible)
                {
                    m_uiTitles[i].Timer();
                }
            }
            m_uiGame.Timer();
            m_uiWin.Timer();
            m_uiHallOfFame.Timer();
            m_uiOptions.Timer();
            m_uiHelp.Timer();
            m_uiCredits.Timer();

            // The found flag is cleared on every tick; CheckTooltip sets it again only when the
            // hovered text has lasted for two ticks.
            Tooltip.s_foundTooltip = false;
            m_isTooltipTest = false;
            CheckTooltip(m_uiUserName);
            CheckTooltip(m_uiHallOfFame);
            CheckTooltip(m_uiOptions);
            CheckTooltip(m_uiHelp);
            CheckTooltip(m_uiCredits);
            CheckTooltip(m_uiGame);
            CheckTooltip(m_uiImageManager);
            CheckTooltip(m_uiTitleButtons);
            if(m_uiTitles != null)
            {
                for(int i = 0; i < NR_MAX_INTERFACES; i++)
                {
                    CheckTooltip(m_uiTitles[i]);
                }
            }

            // Carries the tooltip test result over to the flag that Draw reads.
            if (m_isTooltip != m_isTooltipTest)
            {
                m_isTooltip = m_isTooltipTest;
            }
        }
        /// <summary>
        /// Only WM_KEYDOWN (0x100) and WM_SYSKEYDOWN (0x104) messages are handled, so releases and
        /// character messages are ignored.
        /// </summary>
        public void ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == 0x100 || msg.Msg == 0x104)
            {
                switch (keyData)
                {
                    case Keys.F9:
                        {
                            // F9 toggles move mode for the game, hall of fame, options, loading
                            // and profile screens. The null checks cover the two screens that are
                            // dropped after use.
                            m_movable = !m_movable;
                            m_uiGame.SetMovable(m_movable);
                            m_uiHallOfFame.SetMovable(m_movable);
                            m_uiOptions.SetMovable(m_movable);
                            if (m_uiLoading != null)
                                m_uiLoading.SetMovable(m_movable);
                            if (m_uiUserName != null)
                                m_uiUserName.SetMovable(m_movable);
                            break;
                        }
                    default:
                        {
                            // Typed keys go to the profile screen's name box while it exists.
                            if (m_uiUserName != null)
                                m_uiUserName.InputKey(keyData, KeyManager.GetKeyCode(ref msg, keyData));
                            break;
                        }
                }
            }
        }
        #endregion

        /// <summary>
        /// Recomputes all four scale factors from the new size but does not pass them to the
        /// screens; Scale does that. It also restarts the music if the profile wants music and it
        /// is not playing.
        /// </summary>
        public void SetSize(int _width, int _height)
        {
            m_width = _width; m_height = _height;
            m_sx = ((float)m_width / (float)m_refWidth);
            m_sy = ((float)m_height / (float)m_refHeight);
            m_sxBkg = ((float)m_width / (float)m_refWidthBkg);
            m_syBkg = ((float)m_height / (float)m_refHeightBkg);

           
            if (m_settings != null && m_settings.GetLastUser().m_music == "On" && m_music != null && !m_music.Playing)
                m_music.Play();
        }
        /// <summary>
        /// Only sets the full-screen and cursor flags; it does not change the title bar, unlike
        /// GameMaximize.
        /// </summary>
        public void Maximize()
        {
            m_fullScreen = true;
            m_cursorIn = true;
        }
        /// <summary>
        /// Resets the board area to its reference rectangle and applies the current factors to the
        /// board and every screen. It does nothing while the board does not exist.
        /// </summary>
        public void Scale()
        {
            if (mahjong != null)
            {
                mahjong.m_area = new Rectangle(146, 70, 1108, 934);
                mahjong.SetScale(m_sx, m_sy);
                SetInterfacesScale();
            }
        }

        /// <summary>
        /// Stops the board, writes the settings to the settings file and sets the flag that
        /// IsClosed reports. Both the image manager's exit button and the title close button end
        /// here.
        /// </summary>
        public void Close()
        {
            if(mahjong != null)
            {
                mahjong.Deactivate();
            }
            if (m_settings != null)
            {
                m_settings.Save(s_projectPath, s_fileSettings);
            }
            m_closed = true;
        }
        #region Getter-Setter
        public void SetCursorIn(bool _isCursorIn) { m_cursorIn = _isCursorIn; }
        #endregion
        /// <summary>
        /// A hovered text has to last for two ticks before it counts. On the first tick with new
        /// text the shown count restarts and the string is stored; on the next tick the same text
        /// sets the found flag and the tooltip position. Screens that are hidden, or that hover no
        /// text, change nothing.
        /// </summary>
        void CheckTooltip(UInterface _ui)
        {
            if (_ui != null && _ui.m_visible)
                if (_ui.m_hoveredText != "")
                {
                    if (_ui.m_hoveredText != Tooltip.s_tooltipString)
                    {
                        Tooltip.s_tooltipStartCount = 0;
                        Tooltip.s_tooltipEndCount = Tooltip.s_tooltipThreshold;
                    }
                    else
                    {
                        Tooltip.s_foundTooltip = true;
                        Tooltip.s_tooltipPos = _ui.m_hoveredMouse;
                    }
                    Tooltip.s_tooltipString = _ui.m_hoveredText;
                }
        }
        #region Loaders
        /// <summary>
        /// Builds one select button and one delete button per profile, 42 pixels apart starting at
        /// y=500. At most 10 profiles are listed.
        /// </summary>
        void LoadUsers(UInterface _ui)
        {
            Dictionary<string, Settings.User>.Enumerator myEnum = m_settings.m_users.GetEnumerator();
            int index = 0;
            while (myEnum.MoveNext())
            {
                // Each profile gets a select checkbox with two images and its name, and a delete
                // button with two images.
                Settings.User user = myEnum.Current.Value;
                    List<Extras> _list = new List<Extras>();
                    {
                        _list.Add(new Extras("image", "text1", new Rectangle(0, 0, 200, 30), "text1", "thick2", "darkgray"));
                        _list.Add(new Extras("image", "text2" + (index + 1), new Rectangle(0, 0, 200, 30), "text2", "thick2", "darkgray"));

                        _list.Add(new Extras("text", "users" + (index + 1), new Rectangle(0, 0, 200, 30), user.m_userName, "thick2", "darkgray"));
                    }

                    // The select button sits at x = 500 and its delete button at x = 700 on the
                    // same row; for the third profile (index 2) both are at y = 584.
                    _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "checkbox", "users" + (index + 1), user.m_userName, new Rectangle(500, 500 + (index * 42), 200, 30), "gradient2", "darkgray", false, _list));
                    List<Extras> _deleteList = new List<Extras>();
                    {
                        _deleteList.Add(new Extras("image", "profiledelete1", new Rectangle(0, 0, 32, 32), "profiledelete1", "thick2", "darkgray"));
                        _deleteList.Add(new Extras("image", "profiledelete2" + (index + 1), new Rectangle(0, 0, 32, 32), "profiledelete2", "thick2", "darkgray"));
                        _deleteList.Add(new Extras("text", "usersdelete" + (index + 1), new Rectangle(0, 0, 32, 32), user.m_userName, "thick2", "darkgray"));
                    }
                    _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "button", "usersdelete" + (index + 1), "Delete profile", new Rectangle(700, 500 + (index * 42), 32, 32), "gradient2", "darkgray", false, _deleteList));
                index++;
                if (index >= 10)
                    break;
            }
        }
        /// <summary>
        /// Each subfolder of Titles whose name does not contain ".svn" becomes a checkbox
        /// "title"+(index+1) with the folder name as its text, placed 50 units lower than the
        /// previous one from y = 100. Its thumbnails are combined into a texture and its puzzles
        /// are added to m_uiTitles[index]. The order is whatever Directory.GetDirectories returns,
        /// and the method always reports true.
        /// </summary>
        public bool LoadTitles(UInterface _ui)
        {
            string path = s_projectPath + Path.DirectorySeparatorChar + "Titles";
            Rectangle r = new Rectangle(30, 100, 220, 50);
            int index = 0, puzzleIndex = 0;
            //for each folder in the given path, load all thumbnails
            foreach (var folder in Directory.GetDirectories(Path.GetFullPath(path)))
            {
                if ((File.GetAttributes(folder) & FileAttributes.Directory)
                          == FileAttributes.Directory)
                {
                    // Keeps only the last path part; the checkbox shows that folder name.
                    string dirName = folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    if (dirName.Contains(".svn") != true)
                    {
                        List<Extras> controlList = new List<Extras>();
                        controlList.Add(new Extras("image", "titlebutton1", new Rectangle(0, 0, 192, 64), "titlebutton1", "thick2", "darkgray"));
                        controlList.Add(new Extras("image", "titlebutton2", new Rectangle(0, 0, 192, 64), "titlebutton2", "thick2", "darkgray"));
                        controlList.Add(new Extras("text", "titlebutton1", new Rectangle(0, 0, 192, 64), "titlebutton1", "thick2", "darkgray"));
                        m_uiImageManager.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "checkbox", "title" + (index + 1), dirName, r, "thick2", "darkgray", false, controlList));
                        r.Y += 50;
                        LoadThumbnails(dirName);
                        // puzzleIndex accumulates so puzzle control ids stay unique across titles. The
                        // first title uses 1..n and the next starts at n+1.
                        puzzleIndex += LoadGames(m_uiTitles[index], dirName, puzzleIndex);
                        index++;
                    }
                }
            }

            return true;

        }
        /// <summary>
        /// Every .thb file in the title folder becomes one puzzle tile with a button, a frame, a
        /// size label, a title, a shape icon, a hall-of-fame button, an info button and optional
        /// completed and best-time marks. Tiles sit four per row, 250 units apart across and 150
        /// down from (230, 100). Example: index 5 lands in row 1, column 1, at (480, 250). Returns
        /// the number of tiles added.
        /// </summary>
        public int LoadGames(UInterface _ui, string _title, int _index)
        {
            string path = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;
            Rectangle r = new Rectangle(230, 100, 220, 50);
            int index = 0;
            //for each file in the given path, load all thumbnails
            foreach (string fileName in Directory.GetFiles(Path.GetFullPath(path)))
            {
                if (Path.GetExtension(fileName) == ".thb")
                {
                    string name = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    if (name.Contains(".svn") != true)
                    {
                        List<Extras> controlList = new List<Extras>();
                        // Every fourth tile starts a new row. The first tile keeps y = 100, so
                        // rows after it begin 150 lower.
                        if (index % 4 == 0)
                        {
                            r.X = 230;
                            if (index != 0)
                                r.Y += 150;
                        }

                        if (System.IO.File.Exists(fileName))
                        {
                            const int cutWidth = 200, cutHeight = 200;
                            Bitmap thbImage = new Bitmap(fileName);
                            int size = 100;
                            // Cuts this thumbnail out of the combined texture made by
                            // LoadThumbnails, which lays them out five per row in 200-pixel cells.
                            // Index 7 is cut at (200, 200). The screen grid holds four per row
                            // while the texture holds five.
                            Animation anim = new Animation("puzzleimage" + (index + 1), _title.ToLower(), new Rectangle((index % 5) * cutWidth, (index / 5) * cutHeight, thbImage.Width, thbImage.Height));
                            m_textureManager.AddAnimation("puzzleimage" + (index + _index + 1), anim);
                            // Puzzle ids add the running offset _index. For the second title,
                            // after a first title of 6 puzzles, its first puzzle is
                            // "puzzlebutton7".
                            controlList.Add(new Extras("image", "puzzleimage" + (index + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (index + _index + 1), "thick2", "darkgray"));
                            controlList.Add(new Extras("image", "puzzleimage" + (index + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (index + _index + 1), "thick2", "darkgray"));
                            controlList.Add(new Extras("text", "puzzleimage" + (index + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (index + _index + 1), "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "button", "puzzlebutton" + (index + _index + 1), name.ToLower(), r, "thick2", "darkgray", false, controlList));

                            List<Extras> controlListFrame = new List<Extras>();
                            controlListFrame.Add(new Extras("image", "thumbframe", new Rectangle(0, 0, thbImage.Width, thbImage.Height), "thumbframe", "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "puzzlesel" + (index + _index + 1), "puzzlesel" + (index + _index + 1), r, "thick2", "darkgray", false, controlListFrame));

                            List<Extras> _controlListEvents = new List<Extras>();
                            _controlListEvents.Add(new Extras("text", name.ToLower(), new Rectangle(32, 0, thbImage.Width, thbImage.Height), size + "", "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "puzzleimagecut" + (index + _index + 1), size + "", new Rectangle(r.X, r.Y, thbImage.Width, thbImage.Height), "thick2", "darkgray", false, _controlListEvents));


                            List<Extras> _controlListEventsTitle = new List<Extras>();
                            _controlListEventsTitle.Add(new Extras("text", name.ToLower(), new Rectangle(0, 0, 100, 30), "puzzletitle" + (index + _index + 1), "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "puzzletitle" + (index + _index + 1), Path.GetFileNameWithoutExtension(fileName), new Rectangle(r.X + 32, r.Y + thbImage.Height, 100, 30), "thick2", "darkgray", false, _controlListEventsTitle));

                            List<Extras> _controlListShape = new List<Extras>();
                            // The shape icon cycles through "shape1" to "shape10" with index % 10.
                            _controlListShape.Add(new Extras("image", "shape" + ((index % 10) + 1), new Rectangle(0, 0, 32, 32), "shape" + ((index % 10) + 1), "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "shape" + ((index % 10) + 1), "shape" + ((index % 10) + 1), new Rectangle(r.X, r.Y, 32, 32), "thick2", "darkgray", false, _controlListShape));

                            List<Extras> _controlListFame = new List<Extras>();
                            _controlListFame.Add(new Extras("image", "halloffameicon", new Rectangle(0, 0, 32, 32), "halloffameicon", "thick2", "darkgray"));
                            _controlListFame.Add(new Extras("image", "halloffameicon", new Rectangle(0, 0, 32, 32), "halloffameicon", "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "button", "halloffame" + (index + _index + 1), "halloffame" + (index + _index + 1), new Rectangle(r.X, r.Y + thbImage.Height, 32, 32), "thick2", "darkgray", false, _controlListFame));

                            List<Extras> _controlListInfo = new List<Extras>();
                            _controlListInfo.Add(new Extras("image", "infoicon", new Rectangle(0, 0, 32, 32), "infoicon", "thick2", "darkgray"));
                            _controlListInfo.Add(new Extras("image", "infoicon", new Rectangle(0, 0, 32, 32), "infoicon", "thick2", "darkgray"));
                            _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "button", "info" + (index + 1), "info" + (index + 1), new Rectangle(r.X + thbImage.Width * 3 / 4, r.Y + thbImage.Height, 32, 32), "thick2", "darkgray", false, _controlListInfo));

                            // Each puzzle's score table is the .dat file beside its thumbnail.
                            // Marks for the current profile go at the tile's top right: completed
                            // 32 units from the edge, best time 64 units from it.
                            Scores _scores = new Scores("", Path.ChangeExtension(fileName, ".dat"));
                            if (_scores.IsCompletedByUser(m_settings.m_lastUser))
                            {
                                List<Extras> _controlListCompleted = new List<Extras>();
                                _controlListCompleted.Add(new Extras("image", "completed", new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));
                                _controlListCompleted.Add(new Extras("image", "completed", new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));
                                _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "completed" + (index + _index + 1), "completed", new Rectangle(r.X + thbImage.Width - 32, r.Y, 32, 32), "thick2", "darkgray", false, _controlListCompleted));
                            }
                            if (_scores.UserHasBestScore(m_settings.m_lastUser))
                            {
                                List<Extras> _controlListBestTime = new List<Extras>();
                                _controlListBestTime.Add(new Extras("image", "besttime", new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
                                _controlListBestTime.Add(new Extras("image", "besttime", new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
                                _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "besttime" + (index + _index + 1), "besttime", new Rectangle(r.X + thbImage.Width - 64, r.Y, 32, 32), "thick2", "darkgray", false, _controlListBestTime));
                            }

                            // The bitmap is read only for its size, so it is released once the
                            // controls are built.
                            thbImage.Dispose();
                            r.X += 250;
                            index++;
                        }
                    }
                }
            }
            return index;
        }
        /// <summary>
        /// Draws every .thb thumbnail of a title into one 1024x1024 bitmap, five per row in
        /// 200-pixel cells. Only the first 25 thumbnails land fully inside it. The result is saved
        /// as "&lt;title&gt;.png" inside the title folder and registered as a texture under the
        /// lowercase title, the name LoadGames cuts from.
        /// </summary>
        public void LoadThumbnails(string _title)
        {
            Bitmap bitmap = new Bitmap(1024, 1024);
            string path = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;
            int index = 0;
            //for each file in the given path, load all thumbnails
            foreach (string fileName in Directory.GetFiles(Path.GetFullPath(path)))
            {
                if (Path.GetExtension(fileName) == ".thb")
                {
                    string name = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    if (name.Contains(".svn") != true)
                    {
                        if (System.IO.File.Exists(fileName))
                        {
                            Bitmap thbImage = new Bitmap(fileName);
                            // A Graphics object is created and released for each thumbnail; the
                            // bitmap itself outlives the loop and is saved after it.
                            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
                            graphics.DrawImage(
                                thbImage,
                                new Rectangle((index % 5) * 200, (index / 5) * 200, thbImage.Width, thbImage.Height));
                            graphics.Dispose();
                            thbImage.Dispose();
                            index++;
                        }
                    }
                }
            }
            string combFile = Path.GetFullPath(path) + Path.DirectorySeparatorChar + _title + ".png";
            bitmap.Save(combFile);
            TextureWrap texWrap = new TextureWrap(m_device, _title.ToLower(), "", combFile);
            m_textureManager.AddTexture(_title.ToLower(), texWrap);
        }
        /// <summary>
        /// Walks the same .thb files in the same order as LoadGames, so the position and id of each
        /// tile match. For each one it removes the completed and best-time marks and adds them
        /// again for the current profile. Returns the tile count so that the caller can offset the
        /// next title, as LoadTitles does.
        /// </summary>
        public int LoadDecorations(UInterface _ui, string _title, int _index)
        {
            string path = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;
            Rectangle r = new Rectangle(230, 100, 220, 50);
            int index = 0;
            //for each file in the given path, load all thumbnails
            foreach (string fileName in Directory.GetFiles(Path.GetFullPath(path)))
            {
                if (Path.GetExtension(fileName) == ".thb")
                {
                    string name = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    if (name.Contains(".svn") != true)
                    {
                        if (index % 4 == 0)
                        {
                            r.X = 230;
                            if (index != 0)
                                r.Y += 150;
                        }

                        if (System.IO.File.Exists(fileName))
                        {
                            Bitmap thbImage = new Bitmap(fileName);
                            Scores _scores = new Scores("", Path.ChangeExtension(fileName, ".dat"));
                            _ui.RemoveControl("completed" + (index + _index + 1));
                            _ui.RemoveControl("besttime" + (index + _index + 1));
                            if (_scores.IsCompletedByUser(m_settings.m_lastUser))
                            {
                                List<Extras> _controlListCompleted = new List<Extras>();
                                _controlListCompleted.Add(new Extras("image", "completed" + (index + _index + 1), new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));
                                _controlListCompleted.Add(new Extras("image", "completed" + (index + _index + 1), new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));
                                _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "completed" + (index + _index + 1), "completed", new Rectangle(r.X + thbImage.Width - 32, r.Y, 32, 32), "thick2", "darkgray", false, _controlListCompleted));
                            }
                            if (_scores.UserHasBestScore(m_settings.m_lastUser))
                            {
                                List<Extras> _controlListBestTime = new List<Extras>();
                                _controlListBestTime.Add(new Extras("image", "besttime" + (index + _index + 1), new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
                                _controlListBestTime.Add(new Extras("image", "besttime" + (index + _index + 1), new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
                                _ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "image", "besttime" + (index + _index + 1), "besttime", new Rectangle(r.X + thbImage.Width - 64, r.Y, 32, 32), "thick2", "darkgray", false, _controlListBestTime));
                            }
                            
                            thbImage.Dispose();
                            r.X += 250;
                            index++;
                        }
                    }
                }
            }
            return index;
        }
        #endregion
        /// <summary>
        /// Shows panel _index and hides all the others, ticking only the matching title checkbox.
        /// Only the chosen title's tile set is loaded. The marks on every panel are then refreshed
        /// with the same running offset that LoadTitles built up, so the ids line up again.
        /// </summary>
        void ShowTitleInterface(int _index)
        {
            int _curIndex = 0;
            for (int j = 0; j < NR_MAX_INTERFACES; j++)
            {
                bool _visible = ((j == _index) ? true : false);
                if (_visible)
                {
                    m_uiImageManagerBack.Show();
                    m_uiImageManager.Show();
                    SoundPlayer.PlaySound("open.wav");
                    m_uiTitles[j].Show();
                }
                else
                {
                    m_uiTitles[j].m_visible = _visible;
                }
                    m_uiImageManager.SetCheckbox("title" + (j + 1), _visible);
                
                string _title = m_uiImageManager.GetControlText("title" + (j + 1));
                if (j == _index)
                {
                    string path = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title + Path.DirectorySeparatorChar;
                    mahjong.LoadTileSet(path, m_textureManager, m_device);
                }
                // Slots whose checkbox text comes back null are skipped, so that no folder path is
                // built for them.
                if (_title != null)
                {
                    _curIndex += LoadDecorations(m_uiTitles[j], _title, _curIndex);
                }
            }
        }
        /// <summary>
        /// Returns the first title whose checkbox is ticked, or 0 when none is.
        /// </summary>
        int GetActiveTitle()
        {
            int i;
            for (i = 0; i < NR_MAX_INTERFACES; i++)
            {
                foreach (ControlText _control in m_uiImageManager.m_controls)
                {
                    if (_control.m_controlID == "title" + (i+1))
                    {
                        if (_control.m_checked == true)
                        {
                            return i;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Copies the last user's profile into the option and game checkboxes. A difficulty string
        /// other than the three names leaves the difficulty boxes unchanged.
        /// </summary>
        void InitUserSettings()
        {
            switch (m_settings.m_users[m_settings.m_lastUser].m_difficulty)
            {
                case "Easy":
                    m_uiOptions.SetCheckbox("difficultyeasy", true);
                    m_uiOptions.SetCheckbox("difficultymedium", false);
                    m_uiOptions.SetCheckbox("difficultyhard", false);
                    break;
                case "Medium":
                    m_uiOptions.SetCheckbox("difficultyeasy", false);
                    m_uiOptions.SetCheckbox("difficultymedium", true);
                    m_uiOptions.SetCheckbox("difficultyhard", false);
                    break;
                case "Hard":
                    m_uiOptions.SetCheckbox("difficultyeasy", false);
                    m_uiOptions.SetCheckbox("difficultymedium", false);
                    m_uiOptions.SetCheckbox("difficultyhard", true);
                    break;
            }
            // As in the options handlers, a ticked box means Off.
            if (m_settings.m_users[m_settings.m_lastUser].m_sound == "On")
                m_uiOptions.SetCheckbox("sound", false);
            else
                m_uiOptions.SetCheckbox("sound", true);
            SoundPlayer.EnableSound(m_settings.m_users[m_settings.m_lastUser].m_sound == "On");
            if (m_settings.m_users[m_settings.m_lastUser].m_music == "On")
                m_uiOptions.SetCheckbox("music", false);
            else
                m_uiOptions.SetCheckbox("music", true);

            // The ghost image box is ticked only when the profile reads "On", unlike the sound and
            // music boxes.
            if (m_settings.m_users[m_settings.m_lastUser].m_ghostImage == "On")
                m_uiGame.SetCheckbox("ghostimage", true);
            else
                m_uiGame.SetCheckbox("ghostimage", false);

            // A profile always starts unpaused, and the colour and pattern boxes mirror its stored
            // zero-based choices.
            m_uiGame.SetCheckbox("gamepause", false);
            for (int i = 0; i < NR_MAX_COLOURS; i++)
            {
                if (m_settings.m_users[m_settings.m_lastUser].m_colorSelected == i)
                {
                    m_uiOptions.SetCheckbox("colorselect" + (i + 1), true);
                }
                else
                    m_uiOptions.SetCheckbox("colorselect" + (i + 1), false);
            }
            for (int i = 0; i < NR_MAX_PATTERNS; i++)
            {
                if (m_settings.m_users[m_settings.m_lastUser].m_patternSelected == i)
                {
                    m_uiOptions.SetCheckbox("patternselect" + (i + 1), true);
                }
                else
                    m_uiOptions.SetCheckbox("patternselect" + (i + 1), false);
            }
        }
        /// <summary>
        /// Switches between full screen and windowed. Going full screen sets m_maximized and closes
        /// the title bar; leaving it sets m_restored and shows the bar. Neither flag is cleared
        /// here, and both are read back through IsMaximized and IsRestored.
        /// </summary>
        void GameMaximize()
        {
            m_fullScreen = !m_fullScreen;

            if (m_fullScreen)
            {
                m_maximized = true;
                m_cursorIn = true;
                m_uiTitleBar.Close();
            }
            else
            {
                m_restored = true;
                m_uiTitleBar.Show();
            }
        }
        void GameMinimize()
        {
            // Only raises the flag; IsMinimized reports it.
            m_minimized = true;
        }
        void GameClose()
        {
            Close();
        }
        /// <summary>
        /// Creates a new Audio object from the music file on each call. Volume is set and playback
        /// started only when the profile's music is "On"; otherwise the track waits until the
        /// options toggle plays it.
        /// </summary>
        void PlayMusic()
        {
            m_music = new Audio(s_projectPath  + s_fileMusic);
            
            if (m_settings.GetLastUser().m_music == "On")
            {
                int volume = -(10000 - 100 * m_settings.GetLastUser().m_musicVolume);
                if (volume <= -10000) { volume = -9999; }
                m_music.Volume = volume;
                m_music.Play();
            }
        }
        /// <summary>
        /// Removes ids 1 to 20 whether or not they exist, then rebuilds the list. LoadUsers builds
        /// at most 10 profiles, so the removal covers them all.
        /// </summary>
        void RestoreUserControls(UInterface _ui)
        {
            for (int i = 0; i < 20; i++)
            {

                _ui.RemoveControl("usersdelete" + (i + 1));
                _ui.RemoveControl("users" + (i + 1));
            }
            LoadUsers(_ui);
        }
    }
}
