/*
 * Runs the whole front end of the puzzle game on a Direct3D device. It builds every screen from
 * layout files, draws them each frame in a fixed stacking order, and routes mouse, key and timer
 * events to them and to the GameJigsaw board. Window pixels are divided by scale factors derived
 * from a 1280x1024 reference layout, or 1024x768 for background-scaled screens, so screens and
 * board work in reference coordinates. Screens share state through public m_visible and m_grayed
 * flags and static GameJigsaw flags. Initialize must run before Draw, Timer or any handler, since
 * they use the objects it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using DXGameBase;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;

namespace JigsawPuzzle
{
	/// <summary>
	/// Owns every screen object and the board. The caller drives it through Initialize, SetSize,
	/// Scale, Draw, Timer and the input handlers, and reads back its state through IsClosed,
	/// IsMinimized, IsMaximized, IsRestored, GetWindowPos and GetCursor.
	/// </summary>
	public class JigsawInterface : GameInterface
	{
		/// <summary>
		/// Height in reference pixels by which GameMaximize shifts the game bar controls when the
		/// title bar is hidden or shown.
		/// </summary>
		private const int c_titleBarOffset = 32;
		/// <summary>
		/// Windows message IDs for WM_KEYDOWN and WM_SYSKEYDOWN. ProcessCmdKey ignores every other
		/// message.
		/// </summary>
		private const int c_wmKeyDown = 0x100;
		private const int c_wmSysKeyDown = 0x104;
		/// <summary>
		/// Layout file names for the screens, read relative to s_projectPath by the UInterface
		/// constructor. Close writes four of them back to the same files.
		/// </summary>
		private const string s_uiWin = "ui_win.txt";
		private const string s_uiBuy = "ui_buy.txt";
		private const string s_uiHallOfFame = "ui_halloffame.txt";
		private const string s_uiLoading = "ui_loading.txt";
		private const string s_uiBackground = "ui_background.txt";
		private const string s_uiUserName = "ui_username.txt";
		private const string s_uiGame = "ui_game.txt";
		private const string s_uiMenu = "ui_menu.txt";
		private const string s_uiOptions = "ui_options.txt";
		private const string s_uiImageManager = "ui_imagemanager.txt";
		private const string s_uiImageManagerBack = "ui_imagemanagerback.txt";
		private const string s_uiPuzzleInfo = "ui_puzzleinfo.txt";
		private const string s_uiTitle = "ui_title.txt";
		private const string s_uiHelp = "ui_help.txt";
		private const string s_uiCredits = "ui_credits.txt";
		private const string s_uiTitleBar = "ui_titlebar.txt";
		private const string s_uiTitleButtons = "ui_titlebuttons.txt";
		/// <summary>
		/// Data files for the shared managers. Settings and scores are read from and written to the
		/// per-user folder s_tempPath; the other files are read from s_projectPath.
		/// </summary>
		private const string s_fileTexManager = "texmanager.ini";
		private const string s_fileFontManager = "fonts.txt";
		private const string s_fileColourManager = "colours.txt";
		private const string s_fileCutoutsManager = "cutouts.txt";
		private const string s_fileSettings = "settings.txt";
		private const string s_fileCursors = "cursors.ini";
		private const string s_fileScores = "scores.txt";
		private const string s_fileTexts = "texts.txt";
		private const string s_fileMusic = "music.mp3";

		/// <summary>
		/// Ten title pages exist in m_uiTitles. The loops in this class scan up to 200 puzzle IDs,
		/// 18 background colours and 6 patterns, and the matching control IDs use 1-based suffixes
		/// such as colorselect1 or patternselect6.
		/// </summary>
		public const int NR_MAX_INTERFACES = 10;
		public const int NR_MAX_PUZZLES = 200;
		public const int NR_MAX_COLOURS = 18;
		public const int NR_MAX_PATTERNS = 6;

		/// <summary>
		/// Relative data folder. Initialize clears it for gift, screen-saver and lite builds, so in
		/// those builds data is read from the working folder.
		/// </summary>
		private static String s_projectPath = "JigsawFiles" + Path.DirectorySeparatorChar;
		/// <summary>
		/// Writable per-user folder under local application data. Initialize creates it, and
		/// settings, scores, per-puzzle scores and save-file checks all use it.
		/// </summary>
		private static String s_tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CuteJigsawPuzzle", "JigsawFiles") + Path.DirectorySeparatorChar;
		private static String s_programTitle = "Cute Jigsaw Puzzle";
		private static String s_version = "1.0.19";

		/// <summary>
		/// Edition flags m_liteVersion, m_isDemo, m_isGift and m_isScreenSaver are only read in
		/// this class, so their initial values choose which screens Initialize builds and how
		/// closing behaves. m_appDemoClosed makes the demo screen open its purchase page only on
		/// the first click.
		/// </summary>
		private bool m_appDemoClosed = false;
		private bool m_findObjectMode = false;
		private bool m_liteVersion = false;
		private bool m_isDemo = true;
		private bool m_isGift = false;
		private bool m_isScreenSaver = false;
		private bool m_autosolve = false;
		/// <summary>
		/// m_isTooltipTest is rebuilt on every Timer tick by CheckTooltip and copied into
		/// m_isTooltip, which Draw reads to decide whether to paint the tooltip.
		/// </summary>
		private bool m_isTooltip = false;
		private bool m_isTooltipTest = false;

		/// <summary>
		/// Holds the last RunOnThread started to open a link or a mail. Each new request replaces
		/// it.
		/// </summary>
		private RunOnThread m_thread = null;
		private Device m_device = null;
		/// <summary>
		/// The puzzle board. It is also published as GameJigsaw.s_playPuzzle, and the handlers
		/// reach it by either name.
		/// </summary>
		private GameJigsaw jigsaw = null;

		/// <summary>
		/// Window-state flags exposed through IsMinimized, IsMaximized, IsRestored and IsClosed.
		/// This class sets them only to true; the Set methods let the caller reset the first three.
		/// </summary>
		public bool m_minimized = false;
		public bool m_maximized = false;
		public bool m_restored = false;
		public bool m_closed = false;
		/// <summary>
		/// Counts Timer ticks after CloseDemo resets it. Timer sets m_closed when it reaches 300.
		/// </summary>
		public int m_demoCounter = 0;

		/// <summary>
		/// Client size plus 4 pixels (see SetSize). Each scale is size divided by reference size. A
		/// 1920x1080 client gives 1924/1280 = 1.503 and 1084/1024 = 1.059, and background scales of
		/// 1924/1024 = 1.879 and 1084/768 = 1.411.
		/// </summary>
		public int m_width;
		public int m_height;
		private float m_sx = 1.0f;
		private float m_sy = 1.0f;
		private float m_sxBkg = 1.0f;
		private float m_syBkg = 1.0f;
		/// <summary>
		/// Most screens are laid out for 1280x1024. The menu and the title bar are hit-tested in
		/// the 1024x768 background scale.
		/// </summary>
		public int m_refWidth = 1280;
		public int m_refHeight = 1024;
		public int m_refWidthBkg = 1024;
		public int m_refHeightBkg = 768;

		/// <summary>
		/// m_movable is the layout edit mode toggled by F9 in debug; while it is on, the button
		/// handlers in MouseDown are skipped. m_cursorIn decides whether Draw paints the custom
		/// cursor.
		/// </summary>
		public bool m_movable = false;
		public bool m_fullScreen = true;
		public bool m_cursorIn = true;
		/// <summary>
		/// Last raw mouse position in window pixels. MouseMove stores it and Draw uses it to place
		/// the custom cursor.
		/// </summary>
		private float m_mousePosX = 0;
		private float m_mousePosY = 0;
		private bool m_useCustomCursor = true;

		/// <summary>
		/// Window offset produced by dragging the title bar. MouseMove updates it, MouseUp resets
		/// it to 0,0, and GetWindowPos exposes it.
		/// </summary>
		Rectangle m_windowPos = new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Shared resource managers. Initialize creates them before any UInterface, because each
		/// interface receives them by ref while loading its layout.
		/// </summary>
		public TextureManager		m_textureManager = null;
		public FontManager			m_fontManager = null;
		public ColourManager		m_colourManager = null;
		public CutoutsManager		m_cutoutsManager = null;
		public TextsManager			m_textsManager = null;

		/// <summary>
		/// One UInterface per screen, each null until built. In screen-saver mode only the buy
		/// screen can exist. m_uiLoading and m_uiUserName are set back to null once finished, and
		/// m_uiDemo is built only by CloseDemo, so handlers null-check these.
		/// </summary>
		public UInterface			m_uiHallOfFame = null;
		public UInterface			m_uiLoading = null;
		public UInterface			m_uiUserName = null;
		public UInterface			m_uiGame = null;
		public UInterface			m_uiMenu = null;
		public UInterface			m_uiOptions = null;
		public UInterface			m_uiPuzzleInfo = null;
		public UInterface			m_uiImageManager = null;
		public UInterface			m_uiImageManagerBack = null;
		public UInterface			m_uiWin = null;
		public UInterface			m_uiBuy = null;
		public UInterface			m_uiDemo = null;
		public UInterface			m_uiBackground = null;
		public UInterface			m_uiHelp = null;
		public UInterface			m_uiCredits = null;
		public UInterface			m_uiTitleBar = null;
		public UInterface			m_uiTitleButtons = null;
		/// <summary>
		/// One page of puzzle thumbnails per title folder. Entry i matches the checkbox title(i+1)
		/// in m_uiImageManager.
		/// </summary>
		public UInterface[]			m_uiTitles = null;

		/// <summary>
		/// The global scores and settings both live in s_tempPath. The board also receives
		/// per-puzzle Scores objects whose .dat files mirror the puzzle paths under that folder.
		/// </summary>
		public Scores				m_scores = null;
		public Settings				m_settings = null;
		public Audio				m_music = null;

		/// <summary>
		/// Title-bar mouse position at the previous drag move, used to turn moves into deltas.
		/// </summary>
		Point						m_oldTitleMouse;


		/***************************************/


		public JigsawInterface()
		{
		}


		/***************************************/


		public bool IsDebug()
		{
			// The debug tools (F6 to F9 and the extra credits lines) are enabled only when this
			// fixed folder exists on the machine.
			return Directory.Exists("C:\\Work.svn") ? true : false;
		}


		/***************************************/


		public Rectangle GetWindowPos()
		{
			return (m_windowPos);
		}


		/***************************************/


		public void SetWindowPos(Rectangle _r)
		{
			m_windowPos = _r;
		}


		/***************************************/


		public bool GetCustomCursor()
		{
			return (m_useCustomCursor);
		}


		/***************************************/


		public string GetProjectPath()
		{
			return (s_projectPath);
		}


		/***************************************/


		public void Initialize(Device _device)
		{
			// This must happen first, because every manager and interface below builds its paths
			// from s_projectPath.
			if((m_isGift == true) || (m_isScreenSaver == true) || (m_liteVersion == true))
				s_projectPath = "";

			// Creates the per-user folder before Scores and Settings read from it. CreateDirectory
			// does nothing if the folder already exists.
			Directory.CreateDirectory(s_tempPath);

			// Fonts, textures, colours and texts are loaded here. Every UInterface below looks
			// them up through the refs it receives.
			m_device = _device;
			m_textureManager = new TextureManager(_device, s_projectPath, s_fileTexManager);
			m_fontManager = new FontManager(_device, s_projectPath, s_fileFontManager);
			m_colourManager = new ColourManager(s_projectPath, s_fileColourManager);
			m_cutoutsManager = new CutoutsManager(s_projectPath, s_fileCutoutsManager);
			m_textsManager = new TextsManager(s_projectPath, s_fileTexts);

			m_scores = new Scores(s_tempPath, s_fileScores);
			m_settings = new Settings(s_tempPath, s_fileSettings);

			// The cursor loader takes the texture manager, so this call has to follow its
			// creation.
			CustomCursor.Init(s_projectPath, s_fileCursors, m_textureManager);  

			// The buy screen is built in demo builds even in screen-saver mode. Draw and Timer use
			// it whenever m_isDemo is set, without a null check.
			if(m_isDemo == true)
			{
				m_uiBuy = new UInterface(s_projectPath, s_uiBuy, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiBuy.m_visible = false;
				m_uiBuy.m_background = true;
			}

			// Screen-saver mode builds none of these screens. Draw and Timer skip or return before
			// touching them in that mode.
			if(m_isScreenSaver == false)
			{
				m_uiHallOfFame = new UInterface(s_projectPath, s_uiHallOfFame, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiWin = new UInterface(s_projectPath, s_uiWin, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiLoading = new UInterface(s_projectPath, s_uiLoading, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiUserName = new UInterface(s_projectPath, s_uiUserName, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiGame = new UInterface(s_projectPath, s_uiGame, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiMenu = new UInterface(s_projectPath, s_uiMenu, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiOptions = new UInterface(s_projectPath, s_uiOptions, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiImageManager = new UInterface(s_projectPath, s_uiImageManager, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiImageManagerBack = new UInterface(s_projectPath, s_uiImageManagerBack, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiPuzzleInfo = new UInterface(s_projectPath, s_uiPuzzleInfo, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiBackground = new UInterface(s_projectPath, s_uiBackground, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiHelp = new UInterface(s_projectPath, s_uiHelp, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiCredits = new UInterface(s_projectPath, s_uiCredits, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiTitleBar = new UInterface(s_projectPath, s_uiTitleBar, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				m_uiTitleButtons = new UInterface(s_projectPath, s_uiTitleButtons, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
				// All ten title pages share one layout file and start hidden. LoadTitles later
				// fills each page with its own puzzle buttons.
				m_uiTitles = new UInterface[NR_MAX_INTERFACES];

				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					m_uiTitles[i] = new UInterface(s_projectPath, s_uiTitle, ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);
					m_uiTitles[i].m_visible = false;
				}

				if(m_liteVersion == false)
				{
					// Draw uses the tooltip only outside lite builds, the same condition as here.
					Tooltip.Init(m_textureManager, m_fontManager);
				}

				// Every screen starts hidden except the title buttons. The start sequence below
				// calls Show on the screens it needs.
				m_uiMenu.m_menuEffect = true;

				m_uiMenu.m_visible = false;
				m_uiGame.m_visible = false;
				m_uiOptions.m_visible = false;
				m_uiUserName.m_visible = false;
				m_uiHallOfFame.m_visible = false;
				m_uiBackground.m_visible = false;
				m_uiPuzzleInfo.m_visible = false;
				m_uiWin.m_visible = false;
				m_uiHelp.m_visible = false;
				m_uiCredits.m_visible = false;
				m_uiTitleBar.m_visible = false;
				m_uiTitleButtons.m_visible = true;
				m_uiImageManager.m_visible = false;
				m_uiImageManagerBack.m_visible = false;

				// In debug, non-lite builds four help lines are appended to the credits screen.
				// All four reuse the same extras list.
				if((IsDebug() == true) && (m_liteVersion == false))
				{
					List<Extras> helpText1Extras = new List<Extras>();
					helpText1Extras.Add(new Extras("text", "helpdebug1", new Rectangle(20, 20, 320, 70), "F8 Autosolve", "thick2", "white"));
					m_uiCredits.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "helpdebug1", "ID_HELPDEBUG1", new Rectangle(800, 300, 400, 40), "thick2", "white", false, helpText1Extras));

					m_uiCredits.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "helpdebug2", "ID_HELPDEBUG2", new Rectangle(800, 340, 400, 40), "thick2", "white", false, helpText1Extras));
					m_uiCredits.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "helpdebug3", "ID_HELPDEBUG3", new Rectangle(800, 380, 400, 40), "thick2", "white", false, helpText1Extras));
					m_uiCredits.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "text", "helpdebug4", "ID_HELPDEBUG4", new Rectangle(800, 420, 400, 40), "thick2", "white", false, helpText1Extras));
				}

				// Lite builds never show the loading screen and go straight to the game further
				// down.
				if(m_liteVersion == true)
				{
					m_uiLoading.m_visible = false;
				}

				// Only the title bar can be dragged. MouseMove turns its drags into changes of
				// m_windowPos.
				m_uiTitleBar.m_movable = true;

				m_uiTitleBar.m_background = true;
				m_uiWin.m_background = false;
				m_uiMenu.m_background = true;
				m_uiLoading.m_background = true;
				m_uiUserName.m_background = true;
				m_uiHallOfFame.m_background = true;
				m_uiImageManager.m_background = false;
				m_uiImageManagerBack.m_background = true;
				m_uiBackground.m_background = true;
				m_uiCredits.m_background = true;

				// The credits and the title bar both show the program title followed by the
				// version.
				m_uiCredits.SetControlText("programname", s_programTitle + " " + s_version);

				m_uiGame.SetControlResizable("menudown", false);

				m_uiTitleBar.SetControlText("titlebartext", s_programTitle + " " + s_version);

				m_uiTitleButtons.Show();

				// The background screen, the game bar, the loading screen, the user screen and the
				// demo screen all get the same entry-effect values: scale 1, white and a start
				// count of 40.
				m_uiBackground.Show();
				m_uiBackground.m_uiEffectScale = 1.0f;
				m_uiBackground.m_uiEffectColour = Color.White;
				m_uiBackground.m_uiStartCount = 40;

				m_uiGame.m_uiEffectScale = 1.0f;
				m_uiGame.m_uiEffectColour = Color.White;
				m_uiGame.m_uiStartCount = 40;

				// Gift builds have no user list. All other builds get one row per stored profile.
				if(m_isGift == false)
				{
					LoadUsers(m_uiUserName);
				}

				// Sound starts from the last user's settings, so Settings must already be loaded
				// at this point.
				SoundPlayer.SoundInit(s_projectPath, m_settings.GetLastUser().m_sound == "On", m_settings.GetLastUser().m_soundVolume);

				// Full builds start the loading animation, and Draw detects when it has finished.
				// Lite builds show the game bar and start the music at once.
				if(m_liteVersion == false)
				{
					m_uiLoading.Show();
					m_uiLoading.StartAnimation("startanim");
				}
				else
				{
					m_uiGame.Show();
					PlayMusic();
					SoundPlayer.PlaySound("open.wav");
				}

				m_uiLoading.m_uiEffectScale = 1.0f;
				m_uiLoading.m_uiEffectColour = Color.White;
				m_uiLoading.m_uiStartCount = 40;

				// Syncs the checkboxes to the last user. The board does not exist yet, so the snap
				// distance is applied only when InitUserSettings runs again after a user is
				// chosen.
				InitUserSettings();

				if(m_isGift == false)
				{
					m_uiUserName.SetControlTooltipText("username1", "ID_TYPEUSERNAME");

					// An empty profile name, or the default name "user" in any letter case, is
					// replaced by the operating-system account name as the suggested entry.
					// Otherwise the last user's name is offered.
					if((m_settings.GetLastUser().m_userName == "") || m_settings.GetLastUser().m_userName.ToLower() == "user")
						m_uiUserName.SetControlText("username1", System.Environment.UserName);
					else
						m_uiUserName.SetControlText("username1", m_settings.m_lastUser);
  
					m_uiUserName.SetControlFocused("username1");
					m_uiUserName.m_controlPressed = "username1";

					// Builds the title list, the thumbnail atlases and the puzzle buttons. It
					// needs m_uiTitles, which was created above.
					LoadTitles(m_uiImageManager);
				}
			}

			// The scales come from m_width and m_height, so those must already hold the client
			// size when Initialize is called.
			m_sx = (float)m_width / (float)m_refWidth;
			m_sy = (float)m_height / (float)m_refHeight;

			m_sxBkg = (float)m_width / (float)m_refWidthBkg;
			m_syBkg = (float)m_height / (float)m_refHeightBkg;

			// Applies the new scales to every interface built so far. Scale repeats this once the
			// board exists.
			SetInterfacesScale();

			if(m_isScreenSaver == false)
			{
				// Outside screen-saver mode the board leaves a 40-pixel strip at the top of the
				// 1280x1024 reference area for the game bar. Scale later sets the same two areas.
				jigsaw = new GameJigsaw(m_device, new Rectangle(0, 40, 1280, 984), m_textureManager, m_fontManager, m_colourManager, m_textsManager, s_projectPath, s_tempPath);
			}
			else
			{
				jigsaw = new GameJigsaw(m_device, new Rectangle(0, 0, 1280, 1024), m_textureManager, m_fontManager, m_colourManager, m_textsManager, s_projectPath, s_tempPath);
			}

			jigsaw.SetHiddenObjectMode(m_findObjectMode);
			jigsaw.SetScale(m_sx, m_sy);

			Scale();

			// Published statically so the handlers and the options and info paths can reach the
			// board through GameJigsaw.s_playPuzzle.
			GameJigsaw.s_playPuzzle = jigsaw;

			// Gift and screen-saver builds play the first *.orig image in the working folder. The
			// first *.cut file, if there is one, supplies the cutout, and the image's .inf file
			// supplies the title.
			if((m_isGift == true) || (m_isScreenSaver == true))
			{
				string[] defaultOrigFiles = System.IO.Directory.GetFiles(Directory.GetCurrentDirectory(), "*.orig");
				string[] defaultCutFiles = System.IO.Directory.GetFiles(Directory.GetCurrentDirectory(), "*.cut");

				if(defaultOrigFiles.Length > 0)
				{
					jigsaw.m_userName = m_settings.m_lastUser;

					jigsaw.SetScale(m_sx, m_sy);

					if(defaultCutFiles.Length > 0)
						jigsaw.m_cutout = new Cutout("gift", "gift", defaultCutFiles[0]);

					FileDescription fileDesc = new FileDescription(s_projectPath, Path.ChangeExtension(defaultOrigFiles[0], ".inf"));

					if(fileDesc != null)
						m_uiGame.SetControlText("puzzletitle", fileDesc.m_title);

					jigsaw.CreatePuzzle(Path.ChangeExtension(defaultOrigFiles[0], "cut"), m_device);

					if(fileDesc != null)
						jigsaw.m_trays.m_uiPicture.SetControlText("thumbnailpicture1", fileDesc.m_title);

					m_textureManager.ChangeBackground(m_device, 0, "pattern1select1");

					// The screen saver shows the board at once and turns on autosolve. Timer then
					// places one piece per tick and starts again once the puzzle is done.
					if(m_isScreenSaver == true)
					{
						jigsaw.m_visible = true;
						m_autosolve = true;
					}
				}
			}

			// Lite builds start a game immediately and follow the saved thumbnail choice.
			if(m_liteVersion == true)
			{
				jigsaw.m_visible = true;
				jigsaw.NewGame();

				if(m_settings.GetLastUser().m_thumbnailImage == "On")
					jigsaw.ShowPicture();
				else
					jigsaw.HidePicture();
			}
		}


		/***************************************/


		public void SetMinimized(bool _minimized)
		{
			m_minimized = _minimized;
		}


		/***************************************/


		public void SetMaximized(bool _maximized)
		{
			m_maximized = _maximized;
		}


		/***************************************/


		public void SetRestored(bool _restored)
		{
			m_restored = _restored;
		}


		/***************************************/


		public bool IsMinimized()
		{
			return( m_minimized );
		}


		/***************************************/


		public bool IsMaximized()
		{
			return( m_maximized );
		}


		/***************************************/


		public bool IsRestored()
		{
			return( m_restored );
		}

	
		/***************************************/


		public bool IsClosed()
		{
			return( m_closed );
		}


		/***************************************/


		public void Minimize()
		{
			// Pauses the board and stops the music if it is on and playing. SetSize starts it
			// again when the window gets a size.
			GameJigsaw.m_paused = true;

			if( m_settings != null && m_settings.GetLastUser().m_music == "On" && m_music != null && m_music.Playing == true)
				m_music.Stop();
		}


		/***************************************/


		public System.Windows.Forms.Cursor GetCursor()
		{
			// While the board is visible, the host cursor is whatever the tray code has chosen;
			// otherwise it is the arrow.
			if(jigsaw != null && jigsaw.m_visible == true)
			{
				return Tray.s_cursor;
			}
			else
			{
				return Cursors.Arrow;
			}
		}


		/***************************************/


		public void Draw(Sprite _sprite)
		{
			// Every layer is queued into one TempGraphics under a reference-to-window scale and
			// flushed to the sprite at the end. Call order is therefore stacking order:
			// background, board, screens, dialogs, buy and demo screens, title bar, buttons and
			// tooltip, with the cursor on top.
			TempGraphics temp = new TempGraphics();

			temp.TransformScaleDX(m_sx, m_sy, 1);
			
			if(m_uiBackground != null)
				m_uiBackground.Draw(temp);

			if(jigsaw != null && jigsaw.m_visible == true)
				jigsaw.Paint(temp);
			
			if(m_isScreenSaver == false)
			{
				if(m_uiLoading != null)
				{
					m_uiLoading.Draw(temp);

					// The loading screen ends only when its progress bar is complete and its start
					// animation has finished. It is then released for good, so later frames,
					// Timer, Close and SetInterfacesScale skip it.
					if((m_uiLoading.m_visible == true) && (m_uiLoading.IsProgressDone("progress_ctrl1") == true) && (m_uiLoading.IsAnimationCompleted("startanim") == true))
					{
						m_uiLoading.m_visible = false;
						m_uiLoading = null;

						// Normal builds go on to the user chooser, and gift builds go straight
						// into the game.
						if(m_isGift == false)
						{
							m_uiUserName.Show();
							m_uiUserName.m_uiEffectScale = 1.0f;
							m_uiUserName.m_uiEffectColour = Color.White;
							m_uiUserName.m_uiStartCount = 40;

							SoundPlayer.PlaySound("open.wav");
						}
						else
						{
							jigsaw.ShowPicture();

							// show game
							m_uiGame.m_visible = true;
							jigsaw.m_visible = true;
						}
					}
				}

				if(m_uiUserName != null)
					m_uiUserName.Draw(temp);
			
				m_uiGame.Draw(temp);
				m_uiMenu.Draw(temp);
				m_uiImageManagerBack.Draw(temp);
				m_uiImageManager.Draw(temp);

				// Only visible title pages are drawn. ShowTitleInterface keeps at most one of them
				// visible.
				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					if(m_uiTitles[i] != null && m_uiTitles[i].m_visible == true)
						m_uiTitles[i].Draw(temp);
				}

				m_uiWin.Draw(temp);
				m_uiHallOfFame.Draw(temp);
				m_uiOptions.Draw(temp);
				m_uiPuzzleInfo.Draw(temp);
				m_uiHelp.Draw(temp);
				m_uiCredits.Draw(temp);

				// The buy screen and then the demo screen are drawn after every dialog, so they
				// cover everything except the title bar, title buttons, tooltip and cursor.
				if(m_isDemo == true)
					m_uiBuy.Draw(temp);

				if(m_uiDemo != null)
					m_uiDemo.Draw(temp);

				if(m_uiTitleBar.m_visible == true)
					m_uiTitleBar.Draw(temp);
			
				if(m_uiTitleButtons.m_visible == true)
					m_uiTitleButtons.Draw(temp);

				if(m_liteVersion == false)
				{
					if(m_isTooltip == true)
					{
						if((m_uiMenu != null) && (m_uiMenu.HasTooltip() == true))
							Tooltip.Draw(temp, m_sx, m_sy);
						else
							Tooltip.Draw(temp, m_sx, m_sy);
					}
					else
					{
						// When no interface claimed a tooltip this tick, the tooltip state is
						// cleared, so the next hover starts counting from zero.
						Tooltip.s_tooltipString = "";
						Tooltip.s_tooltipStartCount = 0;
						Tooltip.s_foundTooltip = false;
					}
				}
			}

			// The cursor gets a fresh transform. Its window position is divided by the scale
			// because the transform multiplies it again: at scale 1.5, a mouse at x=300 is queued
			// at reference 200 and drawn at 300.
			if(m_cursorIn == true)
			{
				temp.TransformResetDX();
				temp.TransformScaleDX(m_sx, m_sy, 1);

				CustomCursor.Draw(temp, m_mousePosX / m_sx, m_mousePosY / m_sy, jigsaw.m_cursor);
			}

			temp.FlushBuffer(_sprite);
		}


		/***************************************/


		public void SetSize(int _width, int _height)
		{
			// Adds 4 pixels to width and height before computing the scales. For example,
			// 1280x1024 gives 1284/1280 = 1.003 and 1028/1024 = 1.004. The new factors reach the
			// interfaces and the board only when Scale runs.
			m_width = _width + 4;
			m_height = _height + 4;

			m_sx = (float)m_width / (float)m_refWidth;
			m_sy = (float)m_height / (float)m_refHeight;

			m_sxBkg = (float)m_width / (float)m_refWidthBkg;
			m_syBkg = (float)m_height / (float)m_refHeightBkg;

			// Music that is on but not playing, for example after Minimize stopped it, starts
			// again here.
			if( m_settings != null && m_settings.GetLastUser().m_music == "On" && m_music != null && m_music.Playing != true )
				m_music.Play();
		}


		/***************************************/


		public void Maximize()
		{
			// Only sets flags. GameMaximize does the title bar and control shifts.
			m_fullScreen = true;
			m_cursorIn = true;
		}


		/***************************************/


		public void Scale()
		{
			// Re-applies the play area and the current scales to the board, to the tray code
			// through Tray.s_area, and to every interface. Without a board it does nothing,
			// including the interface scaling.
			if(jigsaw != null)
			{
				if(m_isScreenSaver == false)
				{
					jigsaw.m_area = new Rectangle(0, 40, 1280, 984);
				}
				else
				{
					jigsaw.m_area = new Rectangle(0, 0, 1280, 1024);
				}

				jigsaw.SetScale(m_sx, m_sy);

				Tray.s_area = jigsaw.m_area;

				SetInterfacesScale();
			}
		}


		/***************************************/


		public void Close()
		{
			// Gift builds other than lite do nothing here and never set m_closed. GameClose shows
			// them the demo screen instead.
			if((m_isGift == false) || (m_liteVersion == true))
			{
				if(jigsaw != null)
					jigsaw.Deactivate();

				if(m_settings != null)
				{
					// The per-user folder is created again if it is missing, because Save writes
					// into it.
					if(Directory.Exists(s_tempPath) == false)
						Directory.CreateDirectory(s_tempPath);

					m_settings.Save(s_tempPath, s_fileSettings);
				}

				// Four screen layouts are written back to their files under the project path. The
				// loading screen is skipped once Draw has released it.
				if(m_uiHallOfFame != null)
					m_uiHallOfFame.Save(s_projectPath, s_uiHallOfFame);

				if(m_uiMenu != null)
					m_uiMenu.Save(s_projectPath, s_uiMenu);
			
				if(m_uiOptions != null)
					m_uiOptions.Save(s_projectPath, s_uiOptions);

				if(m_uiLoading != null)
					m_uiLoading.Save(s_projectPath, s_uiLoading);

				m_closed = true;
			}
		}

		
		/***************************************/


		public void SetCursorIn(bool _isCursorIn)
		{
			m_cursorIn = _isCursorIn;
		}
		
		
		/***************************************/


		public void MouseDown(object sender, MouseEventArgs e)
		{
			// Offers a click to the screens in a fixed priority order; the first one that consumes
			// it returns. The board gets a click only when no dialog is open. posX/posY use the
			// 1280x1024 scale for most screens, and posBkgX/posBkgY use the 1024x768 scale for the
			// menu and title bar. At scale 1.5, e.X=600 gives posX=400.
			int volume;
			int posX = (int)((float)e.X / m_sx);
			int posY = (int)((float)e.Y / m_sy);

			int posBkgX = (int)((float)e.X / m_sxBkg);
			int posBkgY = (int)((float)e.Y / m_syBkg);

			// Once the demo screen is up it swallows every click. The first click opens the
			// purchase page; later clicks do nothing else.
			if(m_uiDemo != null)
			{
				m_uiDemo.MouseDown(posX, posY);
				m_uiDemo.m_controlPressed = null;

				if(m_appDemoClosed == false)
				{
					m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_jigsaw_puzzle_demo.php");

					m_appDemoClosed = true;
				}

				return;
			}

			// Any click on the visible buy screen opens the purchase page and closes the screen.
			if(m_uiBuy != null && m_uiBuy.m_visible == true)
			{
				m_uiBuy.MouseDown(posX, posY);

				m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_jigsaw_puzzle_demo.php");

				m_uiBuy.Close();

				return;
			}

			// Window buttons are checked before any dialog, so minimise, maximise and close always
			// work. A press on any other title-button control is consumed as well.
			if(m_uiTitleButtons != null && m_uiTitleButtons.m_visible == true)
			{
				m_uiTitleButtons.MouseDown(posX, posY);

				if(m_uiTitleButtons.m_controlPressed != null)
				{
					switch(m_uiTitleButtons.m_controlPressed)
					{
						case "gameminimize":
						{
							m_uiTitleButtons.m_controlPressed = null;
							GameMinimize();
							return;
						}

						case "gamemaximize":
						{
							GameMaximize();
							m_uiTitleButtons.m_controlPressed = null;
							return;
						}

						case "gameclose":
						{
							m_uiTitleButtons.m_controlPressed = null;
							GameClose();
							return;
						}
					}

					m_uiTitleButtons.m_controlPressed = null;
					return;
				}
			}

			// The credits screen closes on any click. Its OK and close buttons go through
			// OKCredits; any other click, including in movable mode, un-grays the game bar and
			// closes the screen directly.
			if(m_uiCredits != null && m_uiCredits.m_visible == true)
			{
				m_uiCredits.MouseDown(posX, posY);

				if(m_movable == false)
				{
					switch(m_uiCredits.m_controlPressed)
					{
						case "ok_credits":
						case "creditsclose":
						{
							OKCredits();
							m_uiCredits.m_controlPressed = null;
							return;
						}
					}

					m_uiCredits.m_controlPressed = null;
				}

				{
					if(m_uiCredits.m_visible == true)
					{
						m_uiGame.m_grayed = false;

						m_uiCredits.Close();
						return;
					}
				}
			}

			// The puzzle info screen differs: a press on one of its other controls is consumed and
			// leaves it open, and only a click outside every control closes it.
			if(m_uiPuzzleInfo != null && m_uiPuzzleInfo.m_visible == true)
			{
				m_uiPuzzleInfo.MouseDown(posX, posY);

				if(m_uiPuzzleInfo.m_controlPressed != null)
				{
					switch(m_uiPuzzleInfo.m_controlPressed)
					{
						case "exitinfo":
						case "puzzleinfoclose":
						{
							m_uiPuzzleInfo.m_controlPressed = null;
							OKPuzzleInfo();
							return;
						}
					}

					m_uiPuzzleInfo.m_controlPressed = null;
					return;
				}
				else
				{
					if(m_uiPuzzleInfo.m_visible == true)
					{
						m_uiGame.m_grayed = false;

						m_uiPuzzleInfo.Close();
						return;
					}
				}
			}

			// Both sliders are read on every click in the options screen, whatever was hit, and
			// the values are pushed to the sound player and to the music at once.
			if(m_uiOptions != null && m_uiOptions.m_visible == true)
			{
				m_uiOptions.MouseDown(posX, posY);

				m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");

				SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);

				m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2");

				// Music volume is an attenuation in hundredths of a decibel, where 0 is loudest
				// and -10000 silent. A slider value of 100 gives 0, 40 gives -6000, and 0 gives
				// -10000, which is raised to -9999.
				volume = -(10000 - (100 * m_settings.GetLastUser().m_musicVolume));

				if(m_music != null && m_music.Playing == true)
				{
					if(volume <= -10000)
						volume = -9999;

					m_music.Volume = volume;
				}

				if(m_movable == false)
				{
					// The swatch IDs are colorselect1..18 and patternselect1..6. The 0-based loop
					// index is stored in the settings and passed to ChangeBackground, while the
					// pattern texture name is 1-based. Picking colorselect3 stores 2 and keeps the
					// current pattern, for example pattern1select1.
					for(int i=0; i<NR_MAX_COLOURS; i++)
					{
						if(m_uiOptions.m_controlPressed == "colorselect" + (i + 1))
						{
							m_textureManager.ChangeBackground(m_device, i, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");

							m_settings.GetLastUser().m_colorSelected = i;

							SetColourChecked(i + 1);
							m_uiOptions.m_controlPressed = null;

							return;
						}
					}

					for(int i=0; i<NR_MAX_PATTERNS; i++)
					{
						if(m_uiOptions.m_controlPressed == "patternselect" + (i + 1))
						{
							m_textureManager.ChangeBackground(m_device, m_settings.GetLastUser().m_colorSelected, "pattern" + (i + 1) + "select1");

							m_settings.GetLastUser().m_patternSelected = i;

							SetPatternChecked(i + 1);
							m_uiOptions.m_controlPressed = null;

							return;
						}
					}

					switch(m_uiOptions.m_controlPressed)
					{
						// Difficulty is stored as snap distance 0, 1 or 2, and the three
						// checkboxes act as radio buttons.
						case "difficultyeasy":
						{
							m_settings.GetLastUser().m_snapDistance = 0;

							m_uiOptions.SetCheckbox("difficultyeasy", true);
							m_uiOptions.SetCheckbox("difficultymedium", false);
							m_uiOptions.SetCheckbox("difficultyhard", false);

							jigsaw.SetSnapDistance(0);

							m_uiOptions.m_controlPressed = null;
	
							return;
						}

						case "difficultymedium":
						{
							m_settings.GetLastUser().m_snapDistance = 1;

							m_uiOptions.SetCheckbox("difficultyeasy", false);
							m_uiOptions.SetCheckbox("difficultymedium", true);
							m_uiOptions.SetCheckbox("difficultyhard", false);

							jigsaw.SetSnapDistance(1);

							m_uiOptions.m_controlPressed = null;

							return;
						}
						case "difficultyhard":
						{
							m_settings.GetLastUser().m_snapDistance = 2;

							m_uiOptions.SetCheckbox("difficultyeasy", false);
							m_uiOptions.SetCheckbox("difficultymedium", false);
							m_uiOptions.SetCheckbox("difficultyhard", true);

							jigsaw.SetSnapDistance(2);

							m_uiOptions.m_controlPressed = null;

							return;
						}
						// The sound checkbox is checked when sound is off, the reverse of the
						// setting. InitUserSettings and the music toggle follow the same rule.
						case "sound":
						{
							if(m_settings.GetLastUser().m_sound == "On")
							{
								m_settings.GetLastUser().m_sound = "Off";
								SoundPlayer.EnableSound(false);
								SoundPlayer.SoundsStop();
							}
							else
							{
								m_settings.GetLastUser().m_sound = "On";
								SoundPlayer.EnableSound(true);
							}

							m_uiOptions.SetCheckbox("sound", m_settings.GetLastUser().m_sound != "On");
							m_uiOptions.m_controlPressed = null;

							return;
						}
						case "music":
						{
							// This condition matches the builds that call PlayMusic, the only
							// place m_music is created.
							if((m_isGift == false) || (m_liteVersion == true))
							{
								if(m_settings.GetLastUser().m_music == "On")
								{
									m_settings.GetLastUser().m_music = "Off";
									m_music.Pause();
								}
								else
								{
									m_settings.GetLastUser().m_music = "On";
									m_music.Play();
								}

								m_uiOptions.SetCheckbox("music", m_settings.GetLastUser().m_music != "On");
							}

							m_uiOptions.m_controlPressed = null;

							return;
						}
						case "exitoptions":
						case "optionsclose":
						{
							m_uiOptions.m_controlPressed = null;
							OKOptions();
							return;
						}
					}
				}
			}

			// Help follows the same pattern as credits: its OK and close buttons go through
			// OKHelp, and any other click un-grays the game bar and closes it.
			if(m_uiHelp != null && m_uiHelp.m_visible == true)
			{
				m_uiHelp.MouseDown(posX, posY);

				if(m_movable == false)
				{
					switch(m_uiHelp.m_controlPressed)
					{
						case "ok_help":
						case "helpclose":
						{
							OKHelp();
							m_uiHelp.m_controlPressed = null;
							return;
						}
					}

					m_uiHelp.m_controlPressed = null;
				}

				{
					if(m_uiHelp.m_visible == true)
					{
						m_uiGame.m_grayed = false;

						m_uiHelp.Close();
						return;
					}
				}
			}

			// The hall of fame consumes every click while visible. deletescores empties the
			// board's current score list and saves it to that puzzle's file at once. Any click
			// that is not a handled button closes the screen.
			if(m_uiHallOfFame != null && m_uiHallOfFame.m_visible == true)
			{
				m_uiHallOfFame.MouseDown(posX, posY);

				if(m_movable == false)
				{
					switch(m_uiHallOfFame.m_controlPressed)
					{
						case "deletescores":
						{
							if(jigsaw.m_scores != null)
							{
								jigsaw.m_scores.Clear();
								jigsaw.m_scores.Save(s_tempPath, jigsaw.m_scores.m_fileName);

								m_uiHallOfFame.InitScores(jigsaw.m_scores);
							}
						
							m_uiHallOfFame.m_controlPressed = null;
							return;
						}

						case "ok_score":
						case "halloffameclose":
						{
							OKHallOfFame();
							m_uiHallOfFame.m_controlPressed = null;
							return;
						}
					}

					m_uiHallOfFame.m_controlPressed = null;
				}

				{
					if(m_uiHallOfFame.m_visible == true)
					{
						m_uiGame.m_grayed = false;

						m_uiHallOfFame.Close();
					}
				}

				return;
			}

			// The win screen also consumes every click. OK goes to OKWin, which opens the hall of
			// fame; any other click only closes the win screen.
			if(m_uiWin != null && m_uiWin.m_visible == true)
			{
				m_uiWin.MouseDown(posX, posY);

				if(m_movable == false)
				{
					switch(m_uiWin.m_controlPressed)
					{
						case "ok_win":
						case "winclose":
						{
							OKWin();
							m_uiWin.m_controlPressed = null;
							return;
						}
					}

					m_uiWin.m_controlPressed = null;
				}

				{
					m_uiGame.m_grayed = false;

					m_uiWin.Close();
				}

				return;
			}

			// The menu is laid out in background scale, so it is hit-tested with posBkgX/posBkgY.
			// A grayed menu is ignored: CloseMenu grays it, and clicking menudown on the game bar
			// un-grays it.
			if(m_uiMenu != null && m_uiMenu.m_visible == true && m_uiMenu.m_grayed == false)
			{
				m_uiMenu.MouseDown(posBkgX, posBkgY);

				if(m_movable == false)
				{
					switch(m_uiMenu.m_controlPressed)
					{
						case "ghostimage":
						{
							// Ghost image toggles the setting, the checkbox and the board
							// together. Both directions rebuild the background texture with the
							// user's colour and pattern.
							if(m_settings.GetLastUser().m_ghostImage == "On")
							{
								m_settings.GetLastUser().m_ghostImage = "Off";
								m_uiMenu.SetCheckbox("ghostimage", false);
								m_textureManager.ChangeBackground(m_device, m_settings.GetLastUser().m_colorSelected, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");
								jigsaw.SetGhost(false);
							}
							else
							{
								m_settings.GetLastUser().m_ghostImage = "On";
								m_uiMenu.SetCheckbox("ghostimage", true);
								m_textureManager.ChangeBackground(m_device, m_settings.GetLastUser().m_colorSelected, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");
								jigsaw.SetGhost(true);
							}

							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}

						case "thumbnailimage":
						{
							if(m_settings.GetLastUser().m_thumbnailImage == "On")
							{
								m_settings.GetLastUser().m_thumbnailImage = "Off";
								m_uiMenu.SetCheckbox("thumbnailimage", false);
								jigsaw.HidePicture();
							}
							else
							{
								m_settings.GetLastUser().m_thumbnailImage = "On";
								m_uiMenu.SetCheckbox("thumbnailimage", true);
								jigsaw.ShowPicture();
							}

							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}

						// Pause only checks the box. The board's next click un-pauses it and
						// clears the box again, at the end of this method.
						case "gamepause":
						{
							m_uiMenu.SetCheckbox("gamepause", true);
							jigsaw.Pause();
							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}

						// A new game keeps the current puzzle title for the picture window and
						// shows the picture only when the user's thumbnail setting is on.
						case "newgame":
						{
							m_uiMenu.m_controlPressed = null;
							jigsaw.NewGame();
							jigsaw.m_trays.m_uiPicture.SetControlText("thumbnailpicture1", m_uiGame.GetControlText("puzzletitle"));
							if(m_settings.GetLastUser().m_thumbnailImage == "On")
							{
								jigsaw.ShowPicture();
							}
							CloseMenu();
							return;
						}

						// A hint places one piece and, unlike the other menu items, leaves the
						// menu open.
						case "hint":
						{
							m_uiMenu.m_controlPressed = null;
							jigsaw.AutosolveOnePiece();
							return;
						}

						case "buy":
						{
							m_uiMenu.m_controlPressed = null;

							// Full builds open the purchase page; demo and lite builds open the
							// demo purchase page.
							if((m_liteVersion == false) && (m_isDemo == false))
								m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_jigsaw_puzzle.php");
							else
								m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_jigsaw_puzzle_demo.php");

							CloseMenu();

							return;
						}

						case "help":
						{
							m_uiMenu.m_controlPressed = null;

							GameJigsaw.m_grayed = true;
							m_uiHelp.Show();
							SoundPlayer.PlaySound("open.wav");
							CloseMenu();

							return;
						}

						// Outside gift builds, uploads the puzzle's .orig file under a random name
						// and opens a new mail whose body carries a link built from the same name.
						case "gift":
						{
							if(m_isGift == false)
							{
								string sourcePath = Path.ChangeExtension(jigsaw.m_imageFileName, "orig");
								string destinationPath = RandomName.GetRandomName();

								string ftpPath = "ftp://gifts.example/" + destinationPath;
								string httpLink = "http://gifts.example/gifts/gift.php?id=" + destinationPath;

								FtpUploader u = new FtpUploader();
								u.Upload(s_projectPath, sourcePath, ftpPath, "FTP_USER", "FTP_PASSWORD");

								string m = String.Concat("mailto:", "Type in the email address");

								m += "?subject=Cute Jigsaw Puzzle Gift " + DateTime.Now.ToString();
								m += "&body=Cute Puzzle Link " + " " + httpLink;
								m_thread = new RunOnThread(m);
							}

							m_uiMenu.m_controlPressed = null;
							CloseMenu();

							return;
						}
						// The three arrange items call board methods whose names differ from the
						// item IDs: arrangeframe calls ArrangeOnTheSides, arrangeedge calls
						// ArrangeInRows, and arrangeshuffle calls ArrangeCompact.
						case "arrangeframe":
						{
							jigsaw.ArrangeOnTheSides();
							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}
						case "arrangeedge":
						{
							jigsaw.ArrangeInRows();
							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}
						case "arrangeshuffle":
						{
							jigsaw.ArrangeCompact();
							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}
						case "newtray":
						{
							jigsaw.AddTray();
							m_uiMenu.m_controlPressed = null;
							CloseMenu();
							return;
						}

						// Options grays the game bar, the board and its picture window. OKOptions
						// un-grays all three.
						case "gameoptions":
						{
							m_uiOptions.Show();
							SoundPlayer.PlaySound("open.wav");
							m_uiMenu.m_controlPressed = null;
							m_uiGame.m_grayed = true;
							GameJigsaw.m_grayed = true;
							GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_grayed = true;
							CloseMenu();
							return;
						}
						
						// menuup hides the menu without the fade and brings back the small
						// menu-down controls on the game bar.
						case "menuup":
						{
							m_uiGame.ShowControl("menudown");
							m_uiGame.ShowControl("smallmenuskin");
							m_uiMenu.m_controlPressed = null;
							m_uiMenu.CloseNofade();
							return;
						}

						// Leaving a game hides and deactivates the board, restores the menu-down
						// controls and returns to the puzzle picker on the title last checked.
						// Gift builds show the demo screen instead, or close outright in lite
						// builds.
						case "exitmenu":
						{
							if(m_isGift == false)
							{
								jigsaw.HidePicture();
								jigsaw.m_visible = false;
				
								jigsaw.Deactivate();

								m_uiGame.ShowControl("menudown");
								m_uiGame.ShowControl("smallmenuskin");

								m_uiTitleBar.ShowControl("titlebarstatus");

								// close game
								m_uiGame.m_visible = false;
								m_uiMenu.Close();
								m_uiImageManager.Show();
								SoundPlayer.PlaySound("open.wav");
								m_uiImageManagerBack.Show();
								m_uiTitleBar.SetControlText("titlebartext", s_programTitle + " " + s_version);
								GameJigsaw.s_playPuzzle.SetCursor(GameJigsaw.CursorMode.normal);
								ShowTitleInterface(GetActiveTitle());
							}
							else
							{
								m_uiMenu.m_controlPressed = null;

								if((m_isGift == true) && (m_liteVersion == false))
									CloseDemo();
								else
									Close();
							}

							m_uiMenu.m_controlPressed = null;

							return;
						}
					}
				}
			}

			// The game bar is hit-tested only when it is not grayed, so any dialog that grays it
			// blocks it.
			if(m_uiGame != null && m_uiGame.m_visible == true && m_uiGame.m_grayed == false)
			{
				m_uiGame.MouseDown(posX, posY);

				if(m_movable == false)
				{
					switch(m_uiGame.m_controlPressed)
					{
						case "credits":
						{
							m_uiGame.m_controlPressed = null;
							GameJigsaw.m_grayed = true;
							m_uiGame.m_grayed = true;
							m_uiCredits.Show();
							CloseMenu();
							SoundPlayer.PlaySound("open.wav");
							return;
						}

						// The hall of fame opened from the game bar shows the score list of the
						// puzzle being played.
						case "halloffame":
						{
							m_uiHallOfFame.InitScores(jigsaw.m_scores);
							m_uiHallOfFame.Show();
							SoundPlayer.PlaySound("open.wav");
							m_uiGame.m_grayed = true;
							GameJigsaw.m_grayed = true;
							CloseMenu();
							m_uiGame.m_controlPressed = null;
							return;
						}

						case "menudown":
						{
							m_uiGame.m_controlPressed = null;
							m_uiMenu.m_grayed = false;
							m_uiMenu.Show();
							SoundPlayer.PlaySound("open.wav");
							return;
						}

						// Info shows the .inf details of the current image. Gift builds show a
						// fixed thumbnail animation instead of the puzzle's own one.
						case "info":
						{
							string imageFileName = jigsaw.m_imageFileName;
							FileDescription fileDesc = new FileDescription(s_projectPath, Path.ChangeExtension(imageFileName, ".inf"));

							if(fileDesc != null)
							{
								m_uiPuzzleInfo.SetControlText("puzzletitle", fileDesc.m_title);
								m_uiPuzzleInfo.SetControlText("puzzleauthor", fileDesc.m_author);
								m_uiPuzzleInfo.SetControlText("puzzlecopy", fileDesc.m_copyright);
								m_uiPuzzleInfo.SetControlText("puzzleinfo", fileDesc.m_description);
							}

							if(m_isGift == false)
								m_uiPuzzleInfo.SetControlImage("pictureinfo", jigsaw.m_thumbnailID);
							else
								m_uiPuzzleInfo.SetControlImage("pictureinfo", "smalloriginalthumb");

							m_uiPuzzleInfo.Show();
							CloseMenu();
							SoundPlayer.PlaySound("open.wav");
							m_uiGame.m_grayed = true;
							GameJigsaw.m_grayed = true;
							GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_grayed = true;
							m_uiGame.m_controlPressed = null;
							return;
						}
					}

					m_uiGame.m_controlPressed = null;
				}
			}

			// A press on the title bar itself is consumed so it never reaches the board. MouseMove
			// handles the drag.
			if(m_uiTitleBar != null && m_uiTitleBar.m_visible == true)
			{
				m_uiTitleBar.MouseDown(posBkgX, posBkgY);

				if(m_uiTitleBar.m_controlPressed != null)
				{
					switch(m_uiTitleBar.m_controlPressed)
					{
						case "titlebar":
						{
							m_uiTitleBar.m_controlPressed = null;

							return;
						}
					}
				}
			}

			// Picker buttons: exitmenu goes through GameClose, morepuzzles opens a web page chosen
			// by edition, and a title checkbox switches pages when it reads unchecked.
			if(m_uiImageManager != null && m_uiImageManager.m_visible == true)
			{
				m_uiImageManager.MouseDown(posX, posY);

				switch(m_uiImageManager.m_controlPressed)
				{
					case "exitmenu":
					{
						m_uiImageManager.m_controlPressed = null;
						GameClose();
						return;
					}

					case "morepuzzles":
					{
						m_uiImageManager.m_controlPressed = null;

						if(m_isDemo == false)
							m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_more_puzzles.php");
						else
							m_thread = new RunOnThread("http://www.shop.example/jigsaw_puzzle/buy_more_puzzles_demo.php");

						return;
					}
				}

				{
					if(m_movable == false)
					{
						for(int i=0; i<NR_MAX_INTERFACES; i++)
						{
							if(m_uiImageManager.m_controlPressed == ("title" + (i + 1)))
							{
								if(m_uiImageManager.GetCheckboxState("title" + (i + 1)) == false)
									ShowTitleInterface(i);

								m_uiImageManager.m_controlPressed = null;
								return;
							}
						}
					}
				}
			}

			// Clicks on a visible title page are matched against three families of 1-based IDs:
			// halloffameN, infoN, and puzzlebuttonN or puzzleselN. N counts across all titles, so
			// with 12 puzzles in the first title, the first puzzle of the second title is 13.
			if(m_uiTitles != null)
			{
				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					if(m_uiTitles[i] != null && m_uiTitles[i].m_visible == true)
					{
						m_uiTitles[i].MouseDown(posX, posY);

						// scores
						for(int j=0; j<NR_MAX_PUZZLES; j++)
						{
							if(m_uiTitles[i].m_controlPressed == "halloffame" + (j+1))
							{
								// The puzzle path is \Titles\<title>\<folder>\<folder>, because
								// the button text is the lower-cased folder name. ChangeExtension
								// then swaps the last part's extension, so ...\kitten.a\kitten.a
								// becomes ...\kitten.a\kitten.dat.
								String imageID = Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (i+1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j+1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j+1));
								Scores jigsawScores = new Scores(s_tempPath, Path.ChangeExtension(imageID, ".dat"));

								// The board's score list is replaced by this puzzle's list, so a
								// later deletescores clears this puzzle's scores.
								jigsaw.m_scores = jigsawScores;

								m_uiHallOfFame.InitScores(jigsaw.m_scores);
								m_uiHallOfFame.Show();
								SoundPlayer.PlaySound("open.wav");

								m_uiTitles[i].m_controlPressed = null;

								return;
							}
						}

						// info
						for(int j=0; j<NR_MAX_PUZZLES; j++)
						{
							if(m_uiTitles[i].m_controlPressed == "info" + (j+1))
							{
								String imageID = Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (i+1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j+1)) + Path.DirectorySeparatorChar + m_uiTitles[i].GetControlText("puzzlebutton" + (j+1));
								FileDescription fileDesc = new FileDescription(s_projectPath, Path.ChangeExtension(imageID, ".inf"));

								if(fileDesc != null)
								{
									m_uiPuzzleInfo.SetControlText("puzzletitle", fileDesc.m_title);
									m_uiPuzzleInfo.SetControlText("puzzleauthor", fileDesc.m_author);
									m_uiPuzzleInfo.SetControlText("puzzlecopy", fileDesc.m_copyright);
									m_uiPuzzleInfo.SetControlText("puzzleinfo", fileDesc.m_description);
								}

								// The info picture uses the thumbnail animation that LoadPuzzles
								// registered under the same global number.
								m_uiPuzzleInfo.SetControlImage("pictureinfo", "puzzleimage" + (j + 1));
								m_uiPuzzleInfo.Show();
								SoundPlayer.PlaySound("open.wav");

								m_uiTitles[i].m_controlPressed = null;

								return;
							}
						}

						// start
						for(int j=0; j<NR_MAX_PUZZLES; j++)
						{
							// Clicking the thumbnail button or its selection frame starts the
							// puzzle. j is the 0-based global index.
							if(m_uiTitles[i].m_controlPressed == "puzzlebutton" + (j+1) || m_uiTitles[i].m_controlPressed == "puzzlesel" + (j+1))
							{
								StartPuzzle(i, j);

								m_uiTitles[i].m_controlPressed = null;
								return;
							}
						}

						m_uiTitles[i].m_controlPressed = null;
					}
				}
			}

			// User rows are users1..usersN in the dictionary's enumeration order, the same order
			// LoadUsers created them in, so the counter i maps a clicked ID back to its profile.
			if(m_uiUserName != null && m_uiUserName.m_visible == true)
			{
				m_uiUserName.MouseDown(posX, posY);

				if(m_movable == false)
				{
					Dictionary<String, Settings.User>.Enumerator iterator = m_settings.m_users.GetEnumerator();

					int i = 0;

					while(iterator.MoveNext() == true)
					{
						// Choosing a profile releases the user screen for good and opens the
						// picker on the first title.
						if(m_uiUserName.m_controlPressed == ("users" + (i+1)))
						{
							// new last user
							m_settings.m_lastUser = m_uiUserName.GetControlText("users" + (i+1));

							// The clicked user is moved to the end of the user list with its own
							// settings, so it is saved as the last user.
							m_settings.AddUser(m_settings.m_lastUser);
							InitUserSettings();

							m_uiUserName.Close();
							m_uiUserName.m_controlPressed = null;
						
							m_uiUserName = null;

							m_uiImageManager.Show();
							SoundPlayer.PlaySound("open.wav");
							m_uiImageManagerBack.Show();
							jigsaw.m_userName = m_settings.m_lastUser;

							ShowTitleInterface(0);

							if(m_isGift == false)
								PlayMusic();

							return;
						}
						else if(m_uiUserName.m_controlPressed == ("usersdelete" + (i+1)))
						{
							// The default profile named "user" is never deleted. After a deletion
							// every row is rebuilt, so the IDs are contiguous again.
							String userDeletion = m_uiUserName.GetControlText("users" + (i+1));

							if(userDeletion != "user")
							{
								m_settings.RemoveUser(userDeletion);
								m_uiUserName.RemoveControl("users" + (i+1));
								m_uiUserName.RemoveControl("usersdelete" + (i+1));
								RestoreUserControls(m_uiUserName);
							}

							m_uiUserName.m_controlPressed = null;
							return;
						}

						++i;
					}

					switch(m_uiUserName.m_controlPressed)
					{
						case "ok_username":
						case "usernameclose":
						{
							m_uiUserName.m_controlPressed = null;
							OKUserName();
							return;
						}
					}

					m_uiUserName.m_controlPressed = null;
				}
			}

			// The board gets the click only when it is visible and no options, hall-of-fame, win,
			// credits or help screen is open. An open menu closes first.
			if(m_uiOptions != null && m_uiOptions.m_visible == false && m_uiHallOfFame.m_visible == false && m_uiWin.m_visible == false
				&& m_uiCredits.m_visible == false && m_uiHelp.m_visible == false && jigsaw.m_visible == true)
			{
				if(m_uiMenu.m_visible == true)
					CloseMenu();

				jigsaw.MouseDown(posX, posY, e.Button);

				// check if the game isn't paused
				if(GameJigsaw.m_paused == false)
				{
					m_uiGame.m_grayed = false;
					GameJigsaw.m_grayed = false;
					GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_grayed = false;

					m_uiMenu.SetCheckbox("gamepause", false);
				}

				// If this click hid the picture window or started closing it, the saved thumbnail
				// setting follows it to Off.
				if((GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_visible == false) ||
					(GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_closing == true))
				{
					m_settings.GetLastUser().m_thumbnailImage = "Off";
				}

				SoundPlayer.PlaySound("select.wav");
			}
		}
		

		/***************************************/


		public void MouseUp(object sender, MouseEventArgs e)
		{
			// Releases go to every existing screen whether visible or not, except the title
			// buttons and bar, so each can end a press or slider drag it started. Then the board
			// gets the release and the finished puzzle is checked.
			int posX = (int)((float)e.X / m_sx);
			int posY = (int)((float)e.Y / m_sy);

			int posBkgX = (int)((float)e.X / m_sxBkg);
			int posBkgY = (int)((float)e.Y / m_syBkg);

			if(m_uiTitleButtons != null && m_uiTitleButtons.m_visible == true)
				m_uiTitleButtons.MouseUp(posX, posY);

			if(m_uiGame != null)
				m_uiGame.MouseUp(posX, posY);

			if(m_uiTitleBar != null && m_uiTitleBar.m_visible == true)
			{
				m_uiTitleBar.MouseUp(posBkgX, posBkgY);

				// Ending a title-bar drag resets the window offset and moves the bar's three
				// controls back to 0,0.
				m_windowPos.X = 0;
				m_windowPos.Y = 0;

				m_uiTitleBar.SetControlPos("titlebar", 0, 0);
				m_uiTitleBar.SetControlPos("titlebartext", 0, 0);
				m_uiTitleBar.SetControlPos("titlebarstatus", 0, 0);
			}

			if(m_uiMenu != null)
				m_uiMenu.MouseUp(posBkgX, posBkgY);

			if(m_uiOptions != null)
				m_uiOptions.MouseUp(posX, posY);

			if(m_uiPuzzleInfo != null)
				m_uiPuzzleInfo.MouseUp(posX, posY);

			if(m_uiUserName != null)
				m_uiUserName.MouseUp(posX, posY);

			if(m_uiHallOfFame != null)
				m_uiHallOfFame.MouseUp(posX, posY);

			if(m_uiHelp != null)
				m_uiHelp.MouseUp(posX, posY);

			if(m_uiCredits != null)
				m_uiCredits.MouseUp(posX, posY);

			jigsaw.MouseUp(posX, posY);

			if(jigsaw.m_visible == true)
			{
				// Completion is handled once per game: m_gameCompleted stops later releases from
				// scoring again.
				if(jigsaw.EverythingIsConnected() == true && jigsaw.m_gameCompleted == false)
				{
					// GetHighScore returns the table slot this score earns, or a negative value
					// when it does not qualify.
					int position = jigsaw.m_scores.GetHighScore(jigsaw.GetGameScore());

					if(position >= 0)
					{
						if(m_isGift == false)
						{
							// The folder part of the image path, for example
							// \Titles\Animals\kitten.a for ...\kitten.a\kitten.a, is created under
							// the per-user folder before the .dat file is saved there.
							String pathScoresDat = jigsaw.m_imageFileName.Substring(0, jigsaw.m_imageFileName.LastIndexOf(Path.DirectorySeparatorChar));

							// force creating the directory
							Directory.CreateDirectory(s_tempPath + pathScoresDat);

							jigsaw.m_scores.SetScore(position, jigsaw.GetGameScore(), jigsaw.m_userName);
							jigsaw.m_scores.Save(s_tempPath, Path.ChangeExtension(jigsaw.m_imageFileName, ".dat"));
						}
						else
						{
							// Gift builds save the score under the project path instead of the
							// per-user folder.
							jigsaw.m_scores.SetScore(position, jigsaw.GetGameScore(), jigsaw.m_userName);
							jigsaw.m_scores.Save(s_projectPath, Path.ChangeExtension(jigsaw.m_imageFileName, ".dat"));
						}
					}

					jigsaw.m_gameCompleted = true;

					// Demo builds show the buy screen first, and Timer brings up the win screen
					// when it closes. Full builds play the win animation now, and lite builds open
					// a web page.
					if(m_isDemo == true)
					{
						m_uiBuy.Show();
					}
					else if(m_liteVersion == false)
					{
						m_uiHallOfFame.InitScores(jigsaw.m_scores);

						m_uiWin.StartAnimation("winanim");
						SoundPlayer.PlaySound("win.wav");
						GameJigsaw.m_grayed = true;
						m_uiWin.Show();
					}
					else
					{
						string webForm = "http://www.games.example/win";

						m_thread = new RunOnThread(webForm);
					}
				}
			}
		}


		/***************************************/


		public void MouseMove(object sender, MouseEventArgs e)
		{
			// Stores the raw position for the cursor, then offers the move in turn: title buttons
			// and title bar, then the topmost open dialog, then menu and game bar, the first
			// visible title page and the picker. The user chooser and the board always get it
			// unless an earlier target returned.
			m_mousePosX = e.X;
			m_mousePosY = e.Y;

			int posX = (int)((float)e.X / m_sx);
			int posY = (int)((float)e.Y / m_sy);

			int posBkgX = (int)((float)e.X / m_sxBkg);
			int posBkgY = (int)((float)e.Y / m_syBkg);

			if(m_uiTitleButtons != null && m_uiTitleButtons.m_visible == true && m_uiTitleButtons.m_closing == false)
			{
				if(m_uiTitleButtons.MouseMove(posX, posY, e.Button) == true)
					return;
			}

			if(m_uiTitleBar != null && m_uiTitleBar.m_visible == true && m_uiTitleBar.m_closing == false)
			{
				// While the title bar reports a drag, the window offset is the bar's current
				// position plus the mouse movement since the last call. With the bar at 0,0, a
				// previous mouse of (100,10) and a current one of (130,15) give (30,5). The bar is
				// then put back at 0,0.
				if(m_uiTitleBar.MouseMove(posBkgX, posBkgY, e.Button) == true)
				{
					if(m_uiTitleBar.GetControlVisible("titlebar") == true)
					{
						m_windowPos = m_uiTitleBar.GetControlPos("titlebar");
						{
							m_windowPos.X += m_uiTitleBar.m_hoveredMouse.X - m_oldTitleMouse.X;
							m_windowPos.Y += m_uiTitleBar.m_hoveredMouse.Y - m_oldTitleMouse.Y;
						}

						m_oldTitleMouse.X = m_uiTitleBar.m_hoveredMouse.X;
						m_oldTitleMouse.Y = m_uiTitleBar.m_hoveredMouse.Y;

						m_uiTitleBar.SetControlPos("titlebar", 0, 0);
						m_uiTitleBar.SetControlPos("titlebartext", 0, 0);
						m_uiTitleBar.SetControlPos("titlebarstatus", 0, 0);

						return;
					}
				}
			}

			// The open dialogs form an if/else chain, so only the first one found sees moves and
			// nothing below it does. Options also applies slider drags live while the left button
			// is held.
			if(m_uiDemo != null && m_uiDemo.m_visible == true)
			{
				return;
			}
			else if(m_uiOptions != null && m_uiOptions.m_visible == true && m_uiOptions.m_closing == false)
			{
				if(m_uiOptions.MouseMove(posX, posY, e.Button) == true && e.Button == MouseButtons.Left)
				{
					m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");

					SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);

					m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2");

					int volume = -(10000 - (100 * m_settings.GetLastUser().m_musicVolume));

					if(m_music != null && m_music.Playing == true)
					{
						if(volume < -10000)
							volume = -9999;

						m_music.Volume = volume;
					}
				}

				return;
			}
			else if(m_uiPuzzleInfo != null && m_uiPuzzleInfo.m_visible == true && m_uiPuzzleInfo.m_closing == false)
			{
				m_uiPuzzleInfo.MouseMove(posX, posY, e.Button);
				return;
			}
			else if(m_uiHelp != null && m_uiHelp.m_visible == true && m_uiHelp.m_closing == false)
			{
				m_uiHelp.MouseMove(posX, posY, e.Button);
				return;
			}
			else if(m_uiCredits != null && m_uiCredits.m_visible == true && m_uiCredits.m_closing == false)
			{
				m_uiCredits.MouseMove(posX, posY, e.Button);
				return;
			}
			else if(m_uiHallOfFame != null && m_uiHallOfFame.m_visible == true && m_uiHallOfFame.m_closing == false)
			{
				m_uiHallOfFame.MouseMove(posX, posY, e.Button);
				return;
			}
			else if(m_uiWin != null && m_uiWin.m_visible == true && m_uiWin.m_closing == false)
			{
				m_uiWin.MouseMove(posX, posY, e.Button);
				return;
			}
			else if(m_uiMenu != null && m_uiMenu.m_visible == true && m_uiMenu.m_grayed == false && m_uiMenu.m_closing == false)
			{
				// Menu and game bar hovers are skipped while the board has selected pieces, so a
				// dragged piece can pass over them.
				if(jigsaw == null || jigsaw.m_selectedPieces.Count <= 0)
				{
					if(m_uiMenu.MouseMove(posBkgX, posBkgY, e.Button) == true)
						return;
				}
			}

			if(m_uiGame != null && m_uiGame.m_visible == true && m_uiGame.m_grayed == false && m_uiGame.m_closing == false)
			{
				if(jigsaw == null || jigsaw.m_selectedPieces.Count <= 0)
				{
					if(m_uiGame.MouseMove(posX, posY, e.Button) == true)
						return;
				}
			}

			if(m_uiTitles != null)
			{
				// Only the first visible title page gets the move.
				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					if(m_uiTitles[i].m_visible == true && m_uiTitles[i].m_closing == false)
					{
						m_uiTitles[i].MouseMove(posX, posY, e.Button);
						break;
					}
				}
			}

			if(m_uiImageManager != null && m_uiImageManager.m_visible == true && m_uiImageManager.m_closing == false)
			{
				if(m_uiImageManager.MouseMove(posX, posY, e.Button) == true)
					return;
			}

			if(m_uiUserName != null)
				m_uiUserName.MouseMove(posX, posY, e.Button);

			if(jigsaw != null)
				jigsaw.MouseMove(posX, posY, e.Button);
		}


		/***************************************/


		public void Timer()
		{
			// Runs once per tick: refreshes the clock and piece count, advances autosolve and the
			// board, ticks each screen, runs the demo timers and recomputes the tooltip.
			// Screen-saver mode stops right after the board.
			TimeSpan timer = jigsaw.GetTime();

			Tooltip.Timer();

			if(jigsaw.m_visible == true && m_isScreenSaver == false)
			{
				// For example, 1 h 5 min 7 s shows as "1h 05:07".
				m_uiGame.SetControlText("timer1",
					(timer.Hours > 0 ? timer.Hours + "h " : "") +
					(timer.Minutes < 10 ? "0" + timer.Minutes : timer.Minutes.ToString()) + ":" +
					(timer.Seconds < 10 ? "0" + timer.Seconds : timer.Seconds.ToString()));

				// Shows connected over total pieces, for example 37/120.
				m_uiGame.SetControlText("pieces1",
					jigsaw.m_countConnectedPieces + "/" + jigsaw.m_countPieces);
			}
			
			if(jigsaw != null && jigsaw.m_visible == true)
			{
				// Autosolve places one piece per tick and starts a new game as soon as the puzzle
				// is complete, so it keeps looping.
				if(m_autosolve == true)
				{
					if(jigsaw.EverythingIsConnected() == true)
					{
						jigsaw.NewGame();

						if(m_settings.GetLastUser().m_thumbnailImage == "On")
							jigsaw.ShowPicture();
						else
							jigsaw.HidePicture();
					}
					else
						jigsaw.AutosolveOnePiece();
				}

				jigsaw.Timer();
			}

			if(m_isScreenSaver == true)
				return;

			if(m_uiBackground != null)
				m_uiBackground.Timer();

			if(m_uiTitleBar != null)
				m_uiTitleBar.Timer();

			if(m_uiTitleButtons != null)
				m_uiTitleButtons.Timer();

			if(m_uiLoading != null)
				m_uiLoading.Timer();
			
			if(m_uiUserName != null)
				 m_uiUserName.Timer();

			m_uiImageManager.Timer();
			m_uiImageManagerBack.Timer();

			// Only visible title pages are ticked.
			for(int i=0; i<NR_MAX_INTERFACES; i++)
			{
				if(m_uiTitles[i].m_visible == true)
					m_uiTitles[i].Timer();
			}

			m_uiGame.Timer();
			m_uiMenu.Timer();
			m_uiWin.Timer();
			
			if(m_isDemo == true)
			{
				m_uiBuy.Timer();

				// In demo builds the buy screen pops up whenever the game score is a positive
				// multiple of 300, such as 300 or 600. It closes once its m_counter exceeds 1000.
				// If the puzzle was finished in the meantime, that closing opens the win screen,
				// which MouseUp left for this point.
				if( (jigsaw.GetGameScore() % 300 == 0) && (jigsaw.GetGameScore() > 0) && (m_uiBuy.m_visible == false) )
				{
					m_uiBuy.Show();
				}
				else if(m_uiBuy.m_visible == true && m_uiBuy.m_counter > 1000 && m_uiBuy.m_closing == false)
				{
					m_uiBuy.Close();

					if(jigsaw.m_gameCompleted == true)
					{
						m_uiHallOfFame.InitScores(jigsaw.m_scores);

						m_uiWin.StartAnimation("winanim");
						SoundPlayer.PlaySound("win.wav");
						GameJigsaw.m_grayed = true;
						m_uiWin.Show();
					}
				}
			}

			m_uiHallOfFame.Timer();
			m_uiOptions.Timer();
			m_uiPuzzleInfo.Timer();
			m_uiHelp.Timer();
			m_uiCredits.Timer();

			// Tooltip detection restarts each tick. Screens are checked in this order, and the
			// first one whose HasTooltip is true stops the rest.
			Tooltip.s_foundTooltip = false;
			m_isTooltipTest = false;

			CheckTooltip(m_uiUserName, 1.0f, 1.0f);
			CheckTooltip(m_uiHallOfFame, 1.0f, 1.0f);
			CheckTooltip(m_uiOptions, 1.0f, 1.0f);
			CheckTooltip(m_uiHelp, 1.0f, 1.0f);
			CheckTooltip(m_uiCredits, 1.0f, 1.0f);
			CheckTooltip(m_uiGame, 1.0f, 1.0f);
			// The menu passes its background scale so CheckTooltip can convert its hover position
			// to the main scale.
			CheckTooltip(m_uiMenu, m_uiMenu.m_sxBkg, m_uiMenu.m_syBkg);
			CheckTooltip(m_uiImageManager, 1.0f, 1.0f);
			CheckTooltip(m_uiTitleButtons, 1.0f, 1.0f);
			CheckTooltip(m_uiPuzzleInfo, 1.0f, 1.0f);

			if(m_uiTitles != null)
			{
				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					CheckTooltip(m_uiTitles[i], 1.0f, 1.0f);
				}
			}

			if(m_isTooltip != m_isTooltipTest)
			{
				m_isTooltip = m_isTooltipTest;
			}

			// Once the demo screen exists outside lite builds, m_closed is set on the tick where
			// the counter equals 300, the 301st tick after CloseDemo reset it. The counter keeps
			// rising afterwards, so this fires once.
			if(m_uiDemo != null && m_liteVersion == false)
			{
				if(m_demoCounter == 300)
				{
					m_demoCounter++;
					m_closed = true;
				}
				else
				{
					m_demoCounter++;
				}
			}
		}


		/***************************************/


		public void ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			if(msg.Msg == c_wmKeyDown || msg.Msg == c_wmSysKeyDown)
			{
				// Return acts as OK for the first open dialog in this order. With the picker open,
				// it starts the selected puzzle of the first visible title page.
				if(keyData == Keys.Return)
				{
					if(m_uiUserName != null && m_uiUserName.m_visible == true)
					{
						OKUserName();
					}
					else if(m_uiWin != null && m_uiWin.m_visible == true)
					{
						OKWin();
					}
					else if(m_uiHallOfFame != null && m_uiHallOfFame.m_visible == true)
					{
						OKHallOfFame();
					}
					else if(m_uiOptions != null && m_uiOptions.m_visible == true)
					{
						OKOptions();
					}
					else if(m_uiCredits != null && m_uiCredits.m_visible == true)
					{
						OKCredits();
					}
					else if(m_uiHelp != null && m_uiHelp.m_visible == true)
					{
						OKHelp();
					}
					else if(m_uiPuzzleInfo != null && m_uiPuzzleInfo.m_visible == true)
					{
						OKPuzzleInfo();
					}
					else if(m_uiImageManager != null && m_uiImageManager.m_visible == true)
					{
						for(int i = 0; i<NR_MAX_INTERFACES; i++)
						{
							if(m_uiTitles[i] != null && m_uiTitles[i].m_visible == true)
							{
								StartPuzzle(i, CountTitlesImages(i) + GetSelectedPuzzle(i));
								return;
							}
						}
					}
				}
				else
				{
					// KeyManager turns the message into a character. A nonzero result is typed
					// into the user name screen while that screen exists.
					char c = KeyManager.GetKeyCode(ref msg, keyData);
       
					if(c != 0)
					{
						if(m_uiUserName != null)
							m_uiUserName.InputKey(keyData, c);
					}
					else
					{
						switch( keyData )
						{
							// These editing keys are passed on only while the name screen exists.
							case Keys.Back:
							case Keys.Left:
							case Keys.Right:
							case Keys.Delete:
							{
								if(m_uiUserName != null)
								{
									m_uiUserName.InputKey(keyData, '\0');
									m_uiHallOfFame.InputKey(keyData, '\0');
								}
							}
							break;

							// F5 toggles the library debug flag in every build. F6 to F9 need
							// IsDebug and a non-lite build, and F1 to F4 need IsDebug and
							// find-object mode.
							case Keys.F5:
							{
								DXGameBase.Debug.s_debug = !DXGameBase.Debug.s_debug;
								break;
							}

							case Keys.F6:
							{
								if(IsDebug() == true && m_liteVersion == false)
								{
									m_findObjectMode = !m_findObjectMode;

									jigsaw.SetHiddenObjectMode(m_findObjectMode);
								}

								break;
							}

							case Keys.F7:
							{
								if(IsDebug() == true && m_liteVersion == false)
									jigsaw.SaveGift();

								break;
							}

							// F9 toggles layout edit mode on the main screens. MouseDown skips the
							// button handlers while it is on.
							case Keys.F9:
							{
								if(m_liteVersion == false && IsDebug() == true)
								{
									m_movable = !m_movable;
									m_uiGame.SetMovable(m_movable);
									m_uiMenu.SetMovable(m_movable);
									m_uiHallOfFame.SetMovable(m_movable);
									m_uiOptions.SetMovable(m_movable);

									if(m_uiLoading != null)
										m_uiLoading.SetMovable(m_movable);

									if(m_uiUserName != null)
										m_uiUserName.SetMovable(m_movable);
								}

								break;
							}

							case Keys.F8:
							{
								if(IsDebug() == true && m_liteVersion == false)
								{
									m_autosolve = !m_autosolve;
								}

								break;
							}

							case Keys.F1:
							{
								if(IsDebug() == true && m_findObjectMode == true)
									jigsaw.RotatePiece(1);
								
								break;
							}

							case Keys.F2:
							{
								if(IsDebug() == true && m_findObjectMode == true)
									jigsaw.RotatePiece(-1);

								break;
							}

							case Keys.F3:
							{
								if(IsDebug() == true && m_findObjectMode == true)
									jigsaw.ScalePiece(1);

								break;
							}

							case Keys.F4:
							{
								if(IsDebug() == true && m_findObjectMode == true)
									jigsaw.ScalePiece(-1);

								break;
							}
						}
					}
				}
			}
		}


		/***************************************/


		private void RestoreUserControls(UInterface _ui)
		{
			// Removes up to 20 user rows and delete buttons, more than LoadUsers ever creates,
			// then rebuilds them so the IDs run 1..N again. Deleting the second of four profiles
			// leaves rows users1 to users3.
			for(int i=0; i<20; i++)
			{
				_ui.RemoveControl("usersdelete" + (i+1));
				_ui.RemoveControl("users" + (i+1));
			}

			LoadUsers(_ui);
		}


		/***************************************/


		private void LoadUsers(UInterface _ui)
		{
			// Adds a checkbox row for each stored profile, 80 reference pixels apart from y=440,
			// and a delete button beside every profile except the default "user". At most six rows
			// are made; a seventh profile stays in the settings without a row.
			Dictionary<String, Settings.User>.Enumerator iterator = m_settings.m_users.GetEnumerator();

			int i = 0;

			while(iterator.MoveNext() == true)
			{
				Settings.User user = iterator.Current.Value;

				List<Extras> txtExtras = new List<Extras>();

				txtExtras.Add(new Extras("image", "usertext1", new Rectangle(0, 0, 320, 96), "usertext1", "thick3", "lightgray"));
				txtExtras.Add(new Extras("image", "usertext2" + (i+1), new Rectangle(0, 0, 320, 96), "usertext2", "thick3", "lightgray"));
				txtExtras.Add(new Extras("text", "users" + (i+1), new Rectangle(40, 25, 320, 70), user.m_userName, "thick3", "lightgray"));

				// The checkbox text is the profile name, which MouseDown reads back with
				// GetControlText to choose or delete the profile.
				_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "checkbox", "users" + (i+1), (user.m_userName), new Rectangle(500, 440 + (i * 80), 320, 96), "thick3", "lightgray", false, txtExtras));
				_ui.SetControlTooltipText("users" + (i+1), m_textsManager.GetText("ID_LAUNCHUSER") + " " + user.m_userName);

				if(user.m_userName != "user")
				{
					List<Extras> txtDeleteExtras = new List<Extras>();

					txtDeleteExtras.Add(new Extras("image", "profiledelete1", new Rectangle(0, 0, 64, 64), "profiledelete1", "thick2", "lightgray"));
					txtDeleteExtras.Add(new Extras("image", "profiledelete2" + (i+1), new Rectangle(0, 0, 64, 64), "profiledelete2", "thick2", "lightgray"));
					txtDeleteExtras.Add(new Extras("text", "usersdelete" + (i+1), new Rectangle(0, 0, 64, 64), user.m_userName, "thick2", "lightgray"));

					_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, "button", "usersdelete" + (i+1), m_textsManager.GetText("ID_DELETEPROFILE") + " " + user.m_userName, new Rectangle(840, 440 + (i * 80) + 8, 64, 64), "gradient2", "lightgray", false, txtDeleteExtras));
				}

				i++;

				if(i >= 6)
					break;
			}
		}


		/***************************************/


		private int LoadDecorations(UInterface _ui, string _title, int _index)
		{
			// Refreshes the completed and best-time badges on one title page for the current user.
			// It walks the puzzle folders in the same order and grid as LoadPuzzles, so each badge
			// lands on its thumbnail's top right. _index is the number of puzzles in earlier
			// titles and offsets the IDs. Returns the number of thumbnails found.
			String dirImages = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;

			int positions = 0;

			Rectangle rect = new Rectangle(270, 130, 220, 50);

			foreach(string d in Directory.GetDirectories(Path.GetFullPath(dirImages)) )
			{
				if ((File.GetAttributes(d) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					String title = d.Substring(d.LastIndexOf(Path.DirectorySeparatorChar) + 1);

					if(!title.Contains(".svn"))
					{
						// The thumbnail is named after the folder without its last dot part:
						// folder kitten.a holds kitten.thb.
						int start = d.LastIndexOf(Path.DirectorySeparatorChar) + 1;
						int end = d.LastIndexOf(".") - start;

						string tmpFile = d + Path.DirectorySeparatorChar + d.Substring(start, end) + ".thb";

						// Five thumbnails per row, 200 pixels apart from x=270, with rows 215
						// apart from y=130. The eighth thumbnail (positions 7) sits at x=670,
						// y=345.
						if(positions % 5 == 0)
						{
							rect.X = 270;

							if(positions != 0)
								rect.Y += 215;
						}

						if(File.Exists(tmpFile))
						{
							Bitmap thbImage = new Bitmap(tmpFile);

							// Scores and saves are kept in the per-user folder, under the same
							// relative path as the thumbnail.
							String userFile = s_tempPath + tmpFile.Substring(Path.GetFullPath(s_projectPath).Length);
							Scores scores = new Scores("", Path.ChangeExtension(userFile, ".dat"));

							// Old badges are removed first, so reloading for another user leaves
							// none behind. The unnumbered IDs are the ones LoadPuzzles adds.
							_ui.RemoveControl("completed");
							_ui.RemoveControl("besttime");
							_ui.RemoveControl("completed" + (positions + _index + 1));
							_ui.RemoveControl("besttime" + (positions + _index + 1));

							if(scores.IsCompletedByUser(m_settings.m_lastUser) == true)
							{
								// user has completed the puzzle
								List<Extras> completedExtras = new List<Extras>();

								completedExtras.Add(new Extras("image", "completed" + (positions + _index + 1),	new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));

								_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
									"image", "completed" + (positions + _index + 1), "completed",
									new Rectangle(rect.X + thbImage.Width - 32, rect.Y, 32, 32), "thick2", "darkgray", false,
									completedExtras));
							}
							else
							{
								// An unfinished puzzle gets the uncompleted badge only when the
								// user has no save file, named like kitten.sav.<user>. A started
								// but unfinished puzzle gets no badge.
								if(File.Exists(Path.ChangeExtension(userFile, ".sav") + "." + m_settings.m_lastUser) == false)
								{
									// new puzzle
									List<Extras> uncompletedExtras = new List<Extras>();

									uncompletedExtras.Add(new Extras("image", "completed" + (positions + _index + 1),	new Rectangle(0, 0, 32, 32), "uncompleted", "thick2", "darkgray"));

									_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
										"image", "completed" + (positions + _index + 1), "completed",
										new Rectangle(rect.X + thbImage.Width - 32, rect.Y, 32, 32), "thick2", "darkgray", false,
										uncompletedExtras));
								}
							}

							if(scores.UserHasBestScore(m_settings.m_lastUser) == true)
							{
								List<Extras> bestExtras = new List<Extras>();

								bestExtras.Add(new Extras("image", "besttime" + (positions + _index + 1),	new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
								bestExtras.Add(new Extras("image", "besttime" + (positions + _index + 1),	new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));

								_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
									"image", "besttime" + (positions + _index + 1), "besttime",
									new Rectangle(rect.X + thbImage.Width - 64, rect.Y, 32, 32), "thick2", "darkgray", false,
									bestExtras));
							}

							thbImage.Dispose();

							// Only folders with a thumbnail take a grid slot, the same as in
							// LoadPuzzles.
							rect.X += 200;
							positions++;
						}
					}
				}
			}

			return(positions);
		}


		/***************************************/


		private int LoadPuzzles(UInterface _ui, string _title, int _index)
		{
			// Creates each puzzle's controls on one title page: thumbnail button, two selection
			// frames, piece count, shape icon, name, hall-of-fame and info buttons, and badges.
			// IDs carry the 1-based global number positions + _index + 1. Uses the same folder
			// order and grid as LoadDecorations and returns the thumbnail count.
			String dirImages = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;

			int positions = 0;

			Rectangle rect = new Rectangle(270, 130, 220, 50);

			foreach(string d in Directory.GetDirectories(Path.GetFullPath(dirImages)) )
			{
				if ((File.GetAttributes(d) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					String title = d.Substring(d.LastIndexOf(Path.DirectorySeparatorChar) + 1);
					// The display name drops the last dot part and turns underscores into spaces,
					// so Red_Fox.a becomes Red Fox. Every puzzle folder name must contain a dot,
					// otherwise Substring throws.
					String shortTitle = title.Substring(0, title.LastIndexOf("."));
					shortTitle = shortTitle.Replace("_", " ");

					if(!title.Contains(".svn"))
					{
						List<Extras> txtExtras = new List<Extras>();
                    
						int start = d.LastIndexOf(Path.DirectorySeparatorChar) + 1;
						int end = d.LastIndexOf(".") - start;
						string tmpFile = d + Path.DirectorySeparatorChar + d.Substring(start, end) + ".thb";

						if(positions % 5 == 0)
						{
							rect.X = 270;

							if(positions != 0)
								rect.Y += 215;
						}

						if(File.Exists(tmpFile))
						{
							Bitmap thbImage = new Bitmap(tmpFile);

							FileDescription thbInf = new FileDescription("", Path.ChangeExtension(tmpFile, "inf"));

							int pointsOffset = 0;
							// The number shown on each thumbnail is the line count of the cutout's
							// .pos file. It stays 0 if that file cannot be read or the puzzle has no
							// known shape.
							try
							{
								String cutFile = Path.ChangeExtension(s_projectPath + m_cutoutsManager.GetCutout(thbInf.m_shape).m_cutoutFile, "pos");

								String[] cutLines = File.ReadAllLines(cutFile);

								pointsOffset = cutLines.Length;
							}
							catch(Exception)
							{
							}

							rect.Width = thbImage.Width;
							rect.Height = thbImage.Height;

							// The thumbnail animation cuts cell number positions out of the
							// title's atlas built by LoadThumbnails, 8 cells of 128 pixels per
							// row; cell 10 is at (256,128). It is registered under the global
							// number, which infoN clicks and StartPuzzle rely on.
							Animation animThb = new Animation("puzzleimage" + (positions + 1), _title.ToLower(), new Rectangle((positions % 8) * 128, (positions / 8) * 128, thbImage.Width, thbImage.Height));
							m_textureManager.AddAnimation("puzzleimage" + (positions + _index + 1), animThb);

							txtExtras.Add(new Extras("image", "puzzleimage" + (positions + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (positions + _index + 1), "thick2", "darkgray"));

							txtExtras.Add(new Extras("image", "puzzleimage" + (positions + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (positions + _index + 1), "thick2", "darkgray"));
							txtExtras.Add(new Extras("text", "puzzleimage" + (positions + _index + 1), new Rectangle(0, 0, thbImage.Width, thbImage.Height), "puzzleimage" + (positions + _index + 1), "thick2", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"button", "puzzlebutton" + (positions + _index + 1), title.ToLower(), rect, "gradient2", "darkgray", false,
								txtExtras));

							_ui.SetControlTooltipText("puzzlebutton" + (positions + _index + 1), m_textsManager.GetText("ID_CLICKPLAY") + " " + shortTitle + " " + m_textsManager.GetText("ID_PUZZLE"));
							_ui.SetControlResizable("puzzlebutton" + (positions + _index + 1), false);

							List<Extras> txtCutSelExtras = new List<Extras>();

							txtCutSelExtras.Add(new Extras("image", "thumbnailselection1", new Rectangle(0, 0, 160, 180), "thumbnailselection1", "thick2", "darkgray"));

							// Both frames sit 26 and 27 pixels up and left of the thumbnail.
							// puzzlesel stays visible and starts the puzzle when clicked;
							// puzzleselection starts hidden and is what GetSelectedPuzzle searches
							// for.
							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"image", "puzzlesel" + (positions + _index + 1), "", new Rectangle(rect.X - 26, rect.Y - 27, 160, 128), "thick2", "darkgray", false,
								txtCutSelExtras));

							_ui.SetControlResizable("puzzlesel" + (positions + _index + 1), false);

							List<Extras> txtSelExtras = new List<Extras>();

							txtSelExtras.Add(new Extras("image", "thumbnailselection1", new Rectangle(0, 0, 160, 180), "thumbnailselection1", "thick2", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"image", "puzzleselection" + (positions + _index + 1), "", new Rectangle(rect.X - 26, rect.Y - 27,
								160, 128), "thick2", "darkgray", false,
								txtSelExtras));

							_ui.SetVisibleControl("puzzleselection" + (positions + _index + 1), false);

							List<Extras> txtCutExtras = new List<Extras>();

							txtCutExtras.Add(new Extras("text", title.ToLower(), new Rectangle(0, 0, 100, 30), "" + pointsOffset, "thick2", "lightgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"text", "puzzleimagecut" + (positions + _index + 1), "" + pointsOffset, new Rectangle(rect.X + 32, rect.Y + rect.Height - 32, 100, 30), "thick2", "darkgreen", false,
								txtCutExtras));

							List<Extras> txtTitleExtras = new List<Extras>();

							int titleLength = m_fontManager.GetFont("thick3").GetTextLength(shortTitle);

							txtTitleExtras.Add(new Extras("text", title.ToLower(), new Rectangle(0, 4, 150, thbImage.Height), "puzzletitle" + (positions + _index + 1), "thick3", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"text", shortTitle, shortTitle, new Rectangle(rect.X + 2, rect.Y + rect.Height + 48, 150, 40), "thick3", "blue", false,
								txtTitleExtras));

							List<Extras> cutExtras = new List<Extras>();

							// A puzzle whose .inf names no shape shows shape1.
							String cutShape = thbInf.m_shape == "" ? "shape1" : thbInf.m_shape;

							cutExtras.Add(new Extras("image", cutShape, new Rectangle(0, 0, 32, 32), cutShape, "font1", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"image", cutShape, cutShape, new Rectangle(rect.X, rect.Y + rect.Height - 32, 32, 32), "thick2", "darkgray", false,
								cutExtras));

							List<Extras> infoHallExtras = new List<Extras>();

							infoHallExtras.Add(new Extras("image", "halloffameicon1", new Rectangle(0, 0, 40, 32), "halloffameicon1", "thick2", "darkgray"));
							infoHallExtras.Add(new Extras("image", "halloffameicon2", new Rectangle(0, 0, 40, 32), "halloffameicon2", "thick2", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
								"button", "halloffame" + (positions + _index + 1), "halloffame" + (positions + _index + 1), new Rectangle(rect.X + thbImage.Width - 60, rect.Y + rect.Height + 14, 40, 32), "thick2", "darkgray", false,
								infoHallExtras));
             
							_ui.SetControlTooltipText("halloffame" + (positions + _index + 1), m_textsManager.GetText("ID_CLICKSTART") + " " + shortTitle + " " + m_textsManager.GetText("ID_PUZZLEHALLOFFAME"));

							List<Extras> infoExtras = new List<Extras>();

							infoExtras.Add(new Extras("image", "infoicon1", new Rectangle(0, 0, 38, 30), "infoicon1", "thick2", "darkgray"));
							infoExtras.Add(new Extras("image", "infoicon2", new Rectangle(0, 0, 38, 30), "infoicon2", "thick2", "darkgray"));

							_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
								"button", "info" + (positions + _index + 1), "info" + (positions + _index + 1), new Rectangle(rect.X + 20, rect.Y + rect.Height + 14, 40, 32), "thick2", "darkgray", false,
								infoExtras));

							_ui.SetControlTooltipText("info" + (positions + _index + 1), m_textsManager.GetText("ID_CLICKINFO") + " " + shortTitle + " " + m_textsManager.GetText("ID_PUZZLE"));

							// scores
							Scores scores = new Scores(s_tempPath, Path.ChangeExtension(d.Replace(s_projectPath, ""), ".dat"));

							// These badges come from the per-user scores file of this folder: the
							// folder path relative to the project path, with its extension changed
							// to .dat, under s_tempPath. They carry the unnumbered IDs that
							// LoadDecorations removes.
							if(scores.IsCompletedByUser(m_settings.m_lastUser) == true)
							{
								// user has completed the puzzle
								List<Extras> completedExtras = new List<Extras>();

								completedExtras.Add(new Extras("image", "completed", new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));
								completedExtras.Add(new Extras("image", "completed", new Rectangle(0, 0, 32, 32), "completed", "thick2", "darkgray"));

								_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager,
									"image", "completed", "completed", new Rectangle(rect.X + thbImage.Width - 32, rect.Y, 32, 32), "thick2", "darkgray", false,
									completedExtras));
							}

							if(scores.UserHasBestScore(m_settings.m_lastUser) == true)
							{
								List<Extras> bestExtras = new List<Extras>();

								bestExtras.Add(new Extras("image", "besttime", new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));
								bestExtras.Add(new Extras("image", "besttime", new Rectangle(0, 0, 32, 32), "besttime", "thick2", "darkgray"));

								_ui.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
									"image", "besttime", "besttime", new Rectangle(rect.X + thbImage.Width - 64, rect.Y, 32, 32), "thick2", "darkgray", false,
									bestExtras));
							}

							thbImage.Dispose();

							rect.X += 200;
							positions++;
						}
					}
				}
			}

			return(positions);
		}


		/***************************************/


		private void PlayMusic()
		{
			// Creates a new Audio for the music file on each call and plays it only when the user
			// has music on. The volume uses the slider mapping, so a value of 50 gives -5000.
			m_music = new Audio(s_projectPath + s_fileMusic);

			if(m_settings.GetLastUser().m_music == "On")
			{
				int volume = -(10000 - (100 * m_settings.GetLastUser().m_musicVolume));

				if(volume <= -10000)
					volume = -9999;

				m_music.Volume = volume;
				m_music.Play();
			}
		}
       

		/***************************************/


		private void CheckTooltip(UInterface _ui, float _sx, float _sy)
		{
			// Once an earlier screen this tick has claimed the tooltip, the rest are skipped.
			// Hovered text that is a text ID is shown translated, and anything else as is. A
			// tooltip is marked found only when the same string is hovered on consecutive ticks; a
			// change restarts its counters.
			if(m_isTooltipTest == true)
				return;

			if(_ui != null && _ui.m_visible == true && _ui.m_grayed == false)
			{
				String str = m_textsManager.IsText(_ui.m_hoveredText) == true ? m_textsManager.GetText(_ui.m_hoveredText) : _ui.m_hoveredText;

				if(_ui.m_hoveredText != "")
				{
					if(str != Tooltip.s_tooltipString)
					{
						Tooltip.s_tooltipStartCount = 0;
						Tooltip.s_tooltipEndCount = Tooltip.s_tooltipThreshold;
					}
					else
					{
						Point mouse;
						mouse = new Point();

						if(_sx != 1.0f)
						{
							// Menu hover positions are in background scale and are converted to
							// the main scale: x=500 at background scale 1.8 and main scale 1.5
							// becomes 600.
							mouse.X = (int)((float)_ui.m_hoveredMouse.X * _sx / m_sx);
							mouse.Y = (int)((float)_ui.m_hoveredMouse.Y * _sy / m_sy);
						}
						else
						{
							mouse.X = _ui.m_hoveredMouse.X;
							mouse.Y = _ui.m_hoveredMouse.Y;
						}

						Tooltip.s_foundTooltip = true;
						Tooltip.s_tooltipPos = mouse;
					}
				
					Tooltip.s_tooltipString = str;
				}

				// HasTooltip, not the hovered text, decides whether this screen claims the tooltip
				// for the tick.
				if(_ui.HasTooltip() == true)
				{
					m_isTooltipTest = true;
				}
			}
		}


		/***************************************/


		private void GameMaximize()
		{
			// Toggles full screen. The game controls move up by c_titleBarOffset when the title bar
			// hides and back down when it shows, so the bar never covers them.
			m_fullScreen = !m_fullScreen;

			if(m_fullScreen == true)
			{
				// Full screen hides the title bar. Restoring shows it and sets m_restored for the
				// caller.
				m_maximized = true;
				m_cursorIn = true;

				m_uiTitleBar.m_visible = false;

				m_uiGame.MoveControl("skin1", 0, -c_titleBarOffset);
				m_uiGame.MoveControl("timer1", 0, -c_titleBarOffset);
				m_uiGame.MoveControl("pieces1", 0, -c_titleBarOffset);
				m_uiGame.MoveControl("info", 0, -c_titleBarOffset);
				m_uiGame.MoveControl("halloffame", 0, -c_titleBarOffset);
				m_uiGame.MoveControl("credits", 0, -c_titleBarOffset);
			}
			else
			{
				m_restored = true;

				m_uiTitleBar.Show();

				m_uiGame.MoveControl("skin1", 0, c_titleBarOffset);
				m_uiGame.MoveControl("timer1", 0, c_titleBarOffset);
				m_uiGame.MoveControl("pieces1", 0, c_titleBarOffset);
				m_uiGame.MoveControl("info", 0, c_titleBarOffset);
				m_uiGame.MoveControl("halloffame", 0, c_titleBarOffset);
				m_uiGame.MoveControl("credits", 0, c_titleBarOffset);
			}
		}


		/***************************************/


		private void GameMinimize()
		{
			// Only sets the flag read through IsMinimized.
			m_minimized = true;
		}


		/***************************************/


		private void GameClose()
		{
			// Gift builds other than lite, and demo builds, show the demo screen instead of
			// closing. Close runs in every other build.
			if((m_isGift == true && m_liteVersion == false) || (m_isDemo == true))
			{
				CloseDemo();
			}
			else
			{
				Close();
			}
		}


		/***************************************/


		private void ShowTitleInterface(int _index)
		{
			// Shows title page _index with the picker backdrop and its checkbox checked, hides the
			// other pages, and refreshes the badges on every page. index accumulates each page's
			// thumbnail count so badge IDs match those from LoadPuzzles; with 12 and 8 puzzles,
			// the second page starts at 13.
			int index = 0;

			for(int i=0; i<NR_MAX_INTERFACES; i++)
			{
				bool visible = i == _index;

				if(visible == true)
				{
					m_uiImageManagerBack.Show();
					SoundPlayer.PlaySound("open.wav");
					m_uiTitles[i].Show();
				}
				else
					m_uiTitles[i].m_visible = visible;

				m_uiImageManager.SetCheckbox("title" + (i + 1), visible);

				string title = m_uiImageManager.GetControlText("title" + (i + 1));

				if(title != null)
					index += LoadDecorations(m_uiTitles[i], title, index);
			}
		}


		/***************************************/


		private int GetActiveTitle()
		{
			// Scans the picker's controls for title1..title10 and returns the 0-based index of the
			// first checked one, or 0 when none is checked.
			int i;

			for(i=0; i<NR_MAX_INTERFACES; i++)
			{
				foreach(ControlText control in m_uiImageManager.m_controls)
				{
					if(control.m_controlID == ("title" + (i+1)) && control.m_checked == true)
					{
						return(i);
					}
				}
			}

			return(0);
		}


		/***************************************/


		private void InitUserSettings()
		{
			// Copies the last user's saved settings into the options and menu checkboxes and the
			// board. It runs at start-up and again whenever a user is chosen. A snap distance
			// outside 0..2 leaves the difficulty boxes unchanged.
			if(m_uiOptions != null)
			{
				switch(m_settings.GetLastUser().m_snapDistance)
				{
					case 0:
					{
						m_uiOptions.SetCheckbox("difficultyeasy", true);
						m_uiOptions.SetCheckbox("difficultymedium", false);
						m_uiOptions.SetCheckbox("difficultyhard", false);
						break;
					}

					case 1:
					{
						m_uiOptions.SetCheckbox("difficultyeasy", false);
						m_uiOptions.SetCheckbox("difficultymedium", true);
						m_uiOptions.SetCheckbox("difficultyhard", false);
						break;
					}

					case 2:
					{
						m_uiOptions.SetCheckbox("difficultyeasy", false);
						m_uiOptions.SetCheckbox("difficultymedium", false);
						m_uiOptions.SetCheckbox("difficultyhard", true);
						break;
					}
				}

				// The board snaps at the user's saved difficulty.
				if(jigsaw != null)
					jigsaw.SetSnapDistance(m_settings.GetLastUser().m_snapDistance);

				// The sound and music boxes are checked when the feature is off.
				if(m_settings.GetLastUser().m_sound == "On")
				{
					SoundPlayer.EnableSound(true);
					m_uiOptions.SetCheckbox("sound", false);
				}
				else
				{
					SoundPlayer.EnableSound(false);
					m_uiOptions.SetCheckbox("sound", true);
				}

				if(m_settings.GetLastUser().m_music == "On")
				{
					m_uiOptions.SetCheckbox("music", false);
				}
				else
				{
					m_uiOptions.SetCheckbox("music", true);
				}
			}

			if(m_uiMenu != null)
			{
				if(m_settings.GetLastUser().m_ghostImage == "On")
				{
					m_uiMenu.SetCheckbox("ghostimage", true);
				}
				else
				{
					m_uiMenu.SetCheckbox("ghostimage", false);
				}

				if(m_settings.GetLastUser().m_thumbnailImage == "On")
				{
					m_uiMenu.SetCheckbox("thumbnailimage", true);

					if(jigsaw != null)
						jigsaw.m_trays.m_uiPicture.m_visible = false;
				}
				else
				{
					m_uiMenu.SetCheckbox("thumbnailimage", false);

					if(jigsaw != null)
						jigsaw.m_trays.m_uiPicture.m_visible = false;
				}

				m_uiMenu.SetCheckbox("gamepause", false);
			}

			if(m_uiOptions != null)
			{
				// Only the saved colour and the saved pattern are checked, so the two groups
				// behave as radio buttons.
				for(int i=0; i<NR_MAX_COLOURS; i++)
				{
					if(m_settings.GetLastUser().m_colorSelected == i)
					{
						m_uiOptions.SetCheckbox("colorselect" + (i + 1), true);
					}
					else
						m_uiOptions.SetCheckbox("colorselect" + (i + 1), false);
				}

				for(int i=0; i<NR_MAX_PATTERNS; i++)
				{
					if(m_settings.GetLastUser().m_patternSelected == i)
					{
						m_uiOptions.SetCheckbox("patternselect" + (i + 1), true);
					}
					else
						m_uiOptions.SetCheckbox("patternselect" + (i + 1), false);
				}
			}
		}


		/***************************************/


		private int CountTitlesImages(int index)
		{
			// Counts the puzzle buttons on all title pages before index. This is the offset
			// between a page's local puzzle numbers and the global ones: with pages of 12 and 8
			// puzzles, index 2 gives 20.
			int imgs = 0;

			for(int i=0; i<index; i++)
			{
				imgs += m_uiTitles[i].GetImagesCount("puzzlebutton");
			}

			return (imgs);
		}


		/***************************************/


		private int CountImages(int index)
		{
			// Puzzle count of one title page. OKHallOfFame uses it to stop find-object mode at the
			// last level.
			return( m_uiTitles[index].GetImagesCount("puzzlebutton") );
		}


		/***************************************/


		private void CloseDemo()
		{
			// Builds and shows the demo screen on the first call only. The screen covers the game,
			// swallows clicks in MouseDown, and makes Timer set m_closed after 300 ticks. Its
			// texture and animation are registered before the layout that uses them is loaded.
			if(m_uiDemo == null)
			{
				TextureWrap texWrap = new TextureWrap(m_device, "demoback", s_projectPath, "demo.jpg");

				m_textureManager.AddTexture("demoback", texWrap);

				Animation thbDemoAnim = new Animation("demoimg", "demoback", new Rectangle(0, 0, 1024, 868));
				m_textureManager.AddAnimation("demoimg", thbDemoAnim);

				m_uiDemo = new UInterface(s_projectPath, "ui_demo.txt", ref m_fontManager, ref m_textureManager, ref m_colourManager, ref m_textsManager);

				m_uiDemo.m_background = true;

				// Scaled here directly, because the demo screen is created after
				// SetInterfacesScale last ran.
				m_uiDemo.SetScale(m_sx, m_sy);
				m_uiDemo.SetBackgroundScale(m_sxBkg, m_syBkg);

				m_uiDemo.Show();
				m_uiDemo.m_uiEffectScale = 1.0f;
				m_uiDemo.m_uiEffectColour = Color.White;
				m_uiDemo.m_uiStartCount = 40;

				m_demoCounter = 0;
				
			}
		}


		/***************************************/


		private void SetColourChecked(int _color)
		{
			// _color is 1-based. All swatches are cleared and then one is checked, so 3 checks
			// colorselect3 only.
			for(int i=0; i<NR_MAX_COLOURS; i++)
			{
				m_uiOptions.SetCheckbox("colorselect" + (i+1), false);
			}

			m_uiOptions.SetCheckbox("colorselect" + (_color), true);
		}


		/***************************************/


		private void SetPatternChecked(int _pattern)
		{
			for(int i=0; i<NR_MAX_PATTERNS; i++)
			{
				m_uiOptions.SetCheckbox("patternselect" + (i+1), false);
			}

			m_uiOptions.SetCheckbox("patternselect" + (_pattern), true);
		}

		
		/***************************************/


		private void SetInterfacesScale()
		{
			// Pushes the current scales to every existing screen. The menu uses the background
			// scale for both its controls and its background. The game bar, options, title buttons
			// and title pages get no background scale.
			if(m_uiLoading != null)
			{
				m_uiLoading.SetScale(m_sx, m_sy);
				m_uiLoading.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiUserName != null)
			{
				m_uiUserName.SetScale(m_sx, m_sy);
				m_uiUserName.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiDemo != null) 
			{
				m_uiDemo.SetScale(m_sx, m_sy);
				m_uiDemo.SetBackgroundScale(m_sxBkg, m_syBkg);
			}
			
			if(m_uiTitleBar != null) 
			{
				m_uiTitleBar.SetScale(m_sx, m_sy);
				m_uiTitleBar.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiTitleButtons != null) 
			{
				m_uiTitleButtons.SetScale(m_sx, m_sy);
			}
			
			if(m_uiGame != null)
			{
				m_uiGame.SetScale(m_sx, m_sy);
			}

			if(m_uiMenu != null)
			{
				m_uiMenu.SetScale(m_sxBkg, m_syBkg);
				m_uiMenu.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiBackground != null)
			{
				m_uiBackground.SetScale(m_sx, m_sy);
				m_uiBackground.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiWin != null)
			{
				m_uiWin.SetScale(m_sx, m_sy);
				m_uiWin.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiBuy != null)
			{
				m_uiBuy.SetScale(m_sx, m_sy);
				m_uiBuy.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiHallOfFame != null)
			{
				m_uiHallOfFame.SetScale(m_sx, m_sy);
				m_uiHallOfFame.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiPuzzleInfo != null)
			{
				m_uiPuzzleInfo.SetScale(m_sx, m_sy);
				m_uiPuzzleInfo.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiOptions != null)
			{
				m_uiOptions.SetScale(m_sx, m_sy);
			}

			if(m_uiHelp != null)
			{
				m_uiHelp.SetScale(m_sx, m_sy);
				m_uiHelp.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiCredits != null)
			{
				m_uiCredits.SetScale(m_sx, m_sy);
				m_uiCredits.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiImageManager != null)
			{
				m_uiImageManager.SetScale(m_sx, m_sy);
				m_uiImageManager.SetBackgroundScale(m_sxBkg, m_syBkg);
			}

			if(m_uiImageManagerBack != null)
			{
				m_uiImageManagerBack.SetScale(m_sx, m_sy);
				m_uiImageManagerBack.SetBackgroundScale(m_sxBkg, m_syBkg);
			}
			
			if(m_uiTitles != null)
			{
				for(int i=0; i<NR_MAX_INTERFACES; i++)
				{
					if(m_uiTitles[i] != null)
					{
						m_uiTitles[i].SetScale(m_sx, m_sy);
					}
				}
			}
		}


		/***************************************/


		private bool LoadTitles(UInterface _ui)
		{
			// Adds a checkbox for each title folder with at least one subfolder, 74 pixels apart
			// from y=200, and builds that title's atlas and puzzle buttons on the matching title
			// page. The more-puzzles button goes in the next free slot. positions accumulates the
			// puzzle count, so IDs continue across titles.
			String dirImages = s_projectPath + Path.DirectorySeparatorChar + "Titles";

			int titles = 0;
			int positions = 0;

			Rectangle rect = new Rectangle(6, 200, 192, 72);

			foreach(string d in Directory.GetDirectories(Path.GetFullPath(dirImages)) )
			{
				if ((File.GetAttributes(d) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					String title = d.Substring(d.LastIndexOf(Path.DirectorySeparatorChar) + 1);

					if(!title.Contains(".svn"))
					{
						// check if the folder is empty
						string[] nestedFolders = Directory.GetDirectories(Path.GetFullPath(d));

						if(nestedFolders.Length >= 1)
						{
							List<Extras> txtExtras = new List<Extras>();

							txtExtras.Add(new Extras("image", "titlebutton2", new Rectangle(0, 0, 192, 70), "titlebutton2", "thick2", "lightgray"));
							txtExtras.Add(new Extras("image", "titlebutton1", new Rectangle(0, 0, 192, 70), "titlebutton1", "thick2", "lightgray"));

							int titleLength = m_fontManager.GetFont("thick3").GetTextLength(title);

							// The label is centred on a 180-pixel width: a 100-pixel title starts
							// at x=40.
							txtExtras.Add(new Extras("text", "titlebutton1", new Rectangle((180 - titleLength) / 2, 20, titleLength, 70), "titlebutton1", "thick3", "lightgray"));

							m_uiImageManager.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
								"checkbox", "title" + (titles + 1), title, rect, "thick3", "lightgray", false,
								txtExtras));

							m_uiImageManager.SetControlTooltipText("title" + (titles + 1), m_textsManager.GetText("ID_CLICKVIEW") + " " + title + " " + m_textsManager.GetText("ID_PUZZLE"));

							rect.Y += 74;

							LoadThumbnails(title);
							// LoadThumbnails must run first, because the animations that
							// LoadPuzzles creates reference the texture it registers.
							// m_uiTitles[titles] matches the checkbox title(titles+1).
							positions += LoadPuzzles(m_uiTitles[titles], title, positions);

							titles++;
						}
					}
				}
			}

			{
				List<Extras> txtExtras = new List<Extras>();

				txtExtras.Add(new Extras("image", "titlebutton2", new Rectangle(0, 0, 192, 70), "titlebutton2", "thick2", "lightgray"));
				txtExtras.Add(new Extras("image", "titlebutton1", new Rectangle(0, 0, 192, 70), "titlebutton1", "thick2", "lightgray"));
				txtExtras.Add(new Extras("text", "morepuzzles", new Rectangle(5, 8, 192, 70), "morepuzzles", "thick3", "lightgray"));

				m_uiImageManager.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
					"button", "morepuzzles", "ID_MOREPUZZLESTEXT", rect, "thick3", "lightgray", false,
					txtExtras));

				m_uiImageManager.SetControlResizable("morepuzzles", false);
				m_uiImageManager.SetControlTooltipText("morepuzzles", m_textsManager.GetText("ID_MOREPUZZLES"));

				List<Extras> txtTextExtras = new List<Extras>();

				int BuyMoreTextLength = m_fontManager.GetFont("thick3").GetTextLength("More puzzles");

				txtTextExtras.Add(new Extras("text", "morepuzzles", new Rectangle((180 - BuyMoreTextLength) / 2, 20, 2 * BuyMoreTextLength, 70), "More puzzles", "thick3", "lightgray"));

				m_uiImageManager.AddControl(new ControlText(m_textureManager, m_fontManager, m_colourManager, m_textsManager, 
					"text", "More puzzles", "ID_MOREPUZZLESTEXT", rect, "thick3", "lightgray", false,
					txtTextExtras));
			}

			return true;
		}


		/***************************************/


		private void LoadThumbnails(String _title)
		{
			// Packs the title's thumbnails into one 1024x1024 image, 8 per row in 128-pixel cells,
			// and saves it as <title>.png in the title folder. The texture is registered under the
			// lower-case title. An existing png is used as it is, so it must be deleted before
			// added puzzles appear in it.
			String dirImages = s_projectPath + Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + _title;

			String thumbFile = Path.GetFullPath(dirImages) + Path.DirectorySeparatorChar + _title + ".png";

			if(File.Exists(thumbFile) == false)
			{
				Bitmap thumbImg = new Bitmap(1024, 1024);

				int positions = 0;
				
				foreach(string d in Directory.GetDirectories(Path.GetFullPath(dirImages)) )
				{
					if ((File.GetAttributes(d) & FileAttributes.Directory) == FileAttributes.Directory)
					{
						String title = d.Substring(d.LastIndexOf(Path.DirectorySeparatorChar) + 1);

						if(!title.Contains(".svn"))
						{
							int start = d.LastIndexOf(Path.DirectorySeparatorChar) + 1;
							int end = d.LastIndexOf(".") - start;

							string tmpFile = d + Path.DirectorySeparatorChar + d.Substring(start, end) + ".thb";

							if(File.Exists(tmpFile))
							{
								Bitmap thbImage = new Bitmap(tmpFile);

								Graphics img1 = Graphics.FromImage(thumbImg);

								// Cells follow the folder order, the same order LoadPuzzles uses
								// to pick a cell.
								img1.DrawImage(thbImage, new Rectangle((positions % 8) * 128, (positions / 8) * 128, thbImage.Width, thbImage.Height));

								img1.Dispose();
								thbImage.Dispose();

								positions++;
							}
						}
					}
				}

				thumbImg.Save(thumbFile);
				thumbImg.Dispose();
			}

			// create the texture
			TextureWrap texWrap = new TextureWrap(m_device, _title.ToLower(), "", thumbFile);

			m_textureManager.AddTexture(_title.ToLower(), texWrap);
		}


		/***************************************/


		private void CloseMenu()
		{
			// Grays the menu so MouseDown and MouseMove ignore it, brings back the menu-down
			// controls and closes it without the fade. Does nothing if the menu is hidden.
			if(m_uiMenu.m_visible == true)
			{
				m_uiMenu.m_grayed = true;

				m_uiGame.ShowControl("menudown");
				m_uiGame.ShowControl("smallmenuskin");

				m_uiMenu.CloseNofade();
			}
		}


		/***************************************/


		private void OKCredits()
		{
			m_uiCredits.Close();
			m_uiGame.m_grayed = false;
			GameJigsaw.m_grayed = false;
		}


		/***************************************/


		private void OKHelp()
		{
			m_uiHelp.Close();
			m_uiGame.m_grayed = false;
			GameJigsaw.m_grayed = false;
		}


		/***************************************/


		private void OKHallOfFame()
		{
			// In find-object mode, closing the scores after a finished puzzle loads the next
			// puzzle of the same title until the last one. With 5 puzzles, level 3 moves to 4 and
			// level 4 stays.
			m_uiHallOfFame.Close();

			if(m_findObjectMode == true && jigsaw.m_gameCompleted == true)
			{
				int title = GetActiveTitle();

				jigsaw.Deactivate();

				if(jigsaw.m_levelID < CountImages(title) - 1)
				{
					jigsaw.m_levelID++;
					// Thumbnail and button numbers are global, so the local level is shifted by
					// the earlier titles' puzzle count.
					jigsaw.m_thumbnailID = "puzzleimage" + (jigsaw.m_levelID + 1 + CountTitlesImages(title));

					string imageID = Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (title+1)) + Path.DirectorySeparatorChar + m_uiTitles[title].GetControlText("puzzlebutton" + (jigsaw.m_levelID + 1 + CountTitlesImages(title))) + Path.DirectorySeparatorChar + m_uiTitles[title].GetControlText("puzzlebutton" + (jigsaw.m_levelID + 1 + CountTitlesImages(title)));
					FileDescription fileDesc = new FileDescription(s_projectPath, Path.ChangeExtension(imageID, ".inf"));

					if(fileDesc != null)
					{
						m_uiGame.SetControlText("puzzletitle", fileDesc.m_title);
						jigsaw.m_cutout = m_isGift == false ? m_cutoutsManager.GetCutout(fileDesc.m_shape) : null;
					}

					jigsaw.CreatePuzzle(imageID.Substring(0, imageID.LastIndexOf(".")) + ".cut", m_device);

					if(fileDesc != null)
						jigsaw.m_trays.m_uiPicture.SetControlText("thumbnailpicture1", fileDesc.m_title);

					bool forceThumbnail = m_settings.GetLastUser().m_thumbnailImage == "On";

					if(forceThumbnail == true)
						jigsaw.ShowPicture();

					jigsaw.m_visible = true;
				}
			}

			m_uiGame.m_grayed = false;
			GameJigsaw.m_grayed = false;
		}


		/***************************************/


		private void OKWin()
		{
			// The win screen leads into the hall of fame, and the board stays grayed until
			// OKHallOfFame.
			m_uiWin.Close();

			m_uiHallOfFame.Show();
			SoundPlayer.PlaySound("open.wav");

			GameJigsaw.m_grayed = true;
		}


		/***************************************/


		private void OKUserName()
		{
			// Adds the typed name as a profile when it is not empty, then releases the user screen
			// for good. The board's user name is read from m_lastUser after AddUser. The picker
			// opens on the first title, and music starts outside gift builds.
			String strLastUser = m_uiUserName.GetControlText("username1");

			if(strLastUser != null && strLastUser != "")
				m_settings.AddUser(strLastUser);

			m_uiUserName.Close();
			m_uiUserName = null;

			m_uiImageManager.Show();
			SoundPlayer.PlaySound("open.wav");
			m_uiImageManagerBack.Show();

			// reset the settings of the user
			InitUserSettings();

			jigsaw.m_userName = m_settings.m_lastUser;

			ShowTitleInterface(0);

			if(m_isGift == false)
				PlayMusic();
		}


		/***************************************/


		private void OKOptions()
		{
			// Closing options reads both sliders once more and applies the volumes, setting the
			// music only if it is playing. Then it un-grays the picture window, the board and the
			// game bar.
			m_uiOptions.Close();

			m_settings.GetLastUser().m_soundVolume = m_uiOptions.GetSliderValue("slider1");

			SoundPlayer.SetVolume(m_settings.GetLastUser().m_soundVolume);

			m_settings.GetLastUser().m_musicVolume = m_uiOptions.GetSliderValue("slider2");

			int volume = -(10000 - (100 * m_settings.GetLastUser().m_musicVolume));

			if(volume < -10000)
				volume = -9999;

			if(m_music != null && m_music.Playing == true)
				m_music.Volume = volume;

			GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_grayed = false;
			GameJigsaw.m_grayed = false;
			m_uiGame.m_grayed = false;
		}


		/***************************************/


		private void OKPuzzleInfo()
		{
			m_uiPuzzleInfo.Close();
			GameJigsaw.s_playPuzzle.m_trays.m_uiPicture.m_grayed = false;
			m_uiGame.m_grayed = false;
			GameJigsaw.m_grayed = false;
		}


		/***************************************/


		private void StartPuzzle(int _title, int _puzzle)
		{
			// Starts puzzle _puzzle, a 0-based global index, on title page _title. It builds the
			// image path from the title and button texts, takes the cutout from the .inf shape
			// (none in gift builds), creates the board, closes the picker and shows the game.
			// Title 1 with 12 puzzles before it and index 14 gives level 2.
			String imageID = Path.DirectorySeparatorChar + "Titles" + Path.DirectorySeparatorChar + m_uiImageManager.GetControlText("title" + (_title+1)) + Path.DirectorySeparatorChar + m_uiTitles[_title].GetControlText("puzzlebutton" + (_puzzle+1)) + Path.DirectorySeparatorChar + m_uiTitles[_title].GetControlText("puzzlebutton" + (_puzzle+1));

			jigsaw.m_thumbnailID = "puzzleimage" + (_puzzle + 1);
			jigsaw.m_levelID = _puzzle - CountTitlesImages(_title);

			FileDescription fileDesc = new FileDescription(s_projectPath, Path.ChangeExtension(imageID, ".inf"));

			if(fileDesc != null)
				jigsaw.m_cutout = m_isGift == false ? m_cutoutsManager.GetCutout(fileDesc.m_shape) : null;

			m_uiGame.SetControlText("puzzleuser", "User: " + m_settings.GetLastUser().m_userName);

			jigsaw.SetHiddenObjectMode(m_findObjectMode);
			// The .cut path replaces the last extension, so ...\kitten.a\kitten.a becomes
			// ...\kitten.a\kitten.cut.
			jigsaw.CreatePuzzle(imageID.Substring(0, imageID.LastIndexOf(".")) + ".cut", m_device);

			// The picture window's title is set after CreatePuzzle, which replaces the trays.
			if(fileDesc != null)
			{
				jigsaw.m_trays.m_uiPicture.SetControlText("thumbnailpicture1", fileDesc.m_title);
				m_uiGame.SetControlText("puzzletitle", fileDesc.m_title);
			}

			m_uiTitles[_title].GetControlText("puzzlebutton" + (_puzzle+1));

			m_uiTitleBar.SetControlText("titlebartext", "");

			// The background texture is rebuilt from the user's colour and pattern before play
			// starts.
			m_textureManager.ChangeBackground(m_device, m_settings.GetLastUser().m_colorSelected, "pattern" + (m_settings.GetLastUser().m_patternSelected + 1) + "select1");

			m_uiImageManager.m_visible = false;
			m_uiImageManagerBack.Close();
			m_uiTitles[_title].Close();
			// open game
			SoundPlayer.PlaySound("open.wav");
			m_uiGame.m_visible = true;
			jigsaw.m_visible = true;

			bool forceThumbnail = m_settings.GetLastUser().m_thumbnailImage == "On";

			if(forceThumbnail == true)
				jigsaw.ShowPicture();
		}


		/***************************************/


		private int GetSelectedPuzzle(int _title)
		{
			// Returns the 0-based number of the first visible frame among puzzleselection1 to 100,
			// or 0 when none is visible.
			for(int j=0; j< 100; j++)
			{
				if (m_uiTitles[_title].GetControlVisible("puzzleselection" + (j + 1)) == true)
					return (j);
			}

			return 0;
		}


	}
}
