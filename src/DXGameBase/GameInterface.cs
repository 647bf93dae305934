/*
 * Declares tag strings for the kinds of control and two contracts with no behaviour of their own.
 * Game covers game-level work: cursor and scale, mouse input, painting, time and score, new, load,
 * save, pause and the periodic tick. GameInterface covers the window-level host: DirectX device
 * setup, minimise and maximise state, size and position, raw mouse and key events, sprite drawing
 * and its own Timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DXGameBase
{
    /// <summary>
    /// Each constant is the lowercase tag for one kind of control; the values are distinct.
    /// </summary>
    public static class ControlTypes
    {
        public const string s_typeBackground = "background";
        public const string s_typeIrregularBackground = "irregularbackground";
        public const string s_typeImage = "image";
        public const string s_typeDragable = "dragable_image";
        public const string s_typeButton = "button";
        public const string s_typeProgress = "progress";
        public const string s_typeOpaqueImage = "opaqueimage";
        public const string s_typeEdit = "edit";
        public const string s_typeText = "text";
        public const string s_typeSlider = "slider";
        public const string s_typeAnimation = "animation";
        public const string s_typeCheckBox = "checkbox";
        public const string s_typeWindowBar = "windowbar";
        public const string s_typeContent = "content";
    }

    public interface Game
    {
        void SetCursor(int _cursor);
        /// <summary>
        /// Horizontal and vertical factors are passed separately, so scaling need not keep the
        /// aspect ratio.
        /// </summary>
        void SetScale(float _sx, float _sy);
        void MouseMove(int _x, int _y, MouseButtons _mouseButtons);
        void MouseDown(int _x, int _y, MouseButtons _mouseButtons);
        /// <summary>
        /// Unlike MouseMove and MouseDown, MouseUp receives no button state.
        /// </summary>
        void MouseUp(int _x, int _y);
        void Paint(TempGraphics _g);
        TimeSpan GetTime();
        int GetGameScore();
        void NewGame();
        void Load(string _fileName);
        void Deactivate();
        void SaveAs(string _saveFileName);
        void Pause();
        void Timer();
    }
    public interface GameInterface
    {
        //Control methods
        void Initialize(Microsoft.DirectX.Direct3D.Device _device);   // Induláskor inicializálni
        bool IsMinimized();
        bool IsMaximized();
        bool IsRestored();
        bool IsClosed();

        void Minimize();
        void Maximize();
        void SetMinimized(bool _minimized);
        void SetMaximized(bool _maximized);
        void SetRestored(bool _restored);

        void SetSize(int _width, int _height);
        System.Windows.Forms.Cursor GetCursor();
        void SetCursorIn(bool _isCursorIn); // ez kell, hogy szabadon rajzolgassunk rajta

        //Graphic methods
        void Draw( Microsoft.DirectX.Direct3D.Sprite _sprite );
        void Scale();

        // Statikus pointerek esetén szükség lehet ennek meghívására is
        void Close();
        // Input methods
        void MouseDown(System.Object sender, MouseEventArgs e);
        void MouseUp(System.Object sender, MouseEventArgs e);
        void MouseMove(Object sender, MouseEventArgs e);
        // A 1000/30 idõközönként hívódó fv
        void Timer();

        /// <summary>
        /// Follows the shape of Control.ProcessCmdKey but returns void, so an implementer cannot
        /// report a key as handled.
        /// </summary>
        void ProcessCmdKey( ref Message msg, Keys keyData);

        string GetProjectPath();

        /// <summary>
        /// Returns a flag rather than a cursor object, unlike GetCursor.
        /// </summary>
        bool GetCustomCursor();

        /// <summary>
        /// Paired with SetWindowPos to read and restore window bounds as one rectangle.
        /// </summary>
        Rectangle GetWindowPos();
        void SetWindowPos(Rectangle _r);

    }
}
