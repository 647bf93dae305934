/*
 * A button rectangle that grows or shrinks around its centre through a sequence of scale keyframes
 * chosen by mouse state. The constructor copies each row of V1 (value, speed) pairs into parallel
 * size and speed arrays. Row 0 plays when the mouse is outside, row 1 when hovering and row 2 when
 * pressed, so at least three rows are needed. Mouse hit-tests against the rest rectangle, sets the
 * state and restarts the keyframe index whenever hover or press changes. Tick, called repeatedly,
 * eases the size toward the current keyframe and GetRectangle returns the animated result.
 */
using System;
using System.Drawing;

namespace DXGameBase
{
    public class AnimatedButton
    {
        /// <summary>
        /// Index of the keyframe being approached within the active row; SetContainsMouse resets it
        /// to 0.
        /// </summary>
        int m_animCount;

        public enum AnimatedButtonState
        {
            Normal,
            Hovered,
            Pushed
        } ;

        /// <summary>
        /// The numbers match the row indices Tick uses: 0 outside, 1 hovered, 2 pressed.
        /// </summary>
        public int state
        {
            get
            {
                switch (m_state)
                {
                    case AnimatedButtonState.Normal:
                        return 0;
                    case AnimatedButtonState.Hovered:
                        return 1;
                    case AnimatedButtonState.Pushed:
                        return 2;
                    default:
                        throw (new Exception("unknown button state"));
                }
            }
        }

        /// <summary>
        /// m_sizes[row][k] multiplies the rest width and height; m_speeds[row][k] is the easing
        /// weight for that keyframe. Rows may have different lengths.
        /// </summary>
        float[][] m_sizes;
        float[][] m_speeds;
        /// <summary>
        /// m_orig is the rest rectangle, used for hit-testing and as the centre; m_current is the
        /// animated one that gets drawn.
        /// </summary>
        RectangleF m_orig;
        RectangleF m_current;
        AnimatedButtonState m_state;
        bool m_containsMouse;
        bool m_containsMouseIsPressed;

        public AnimatedButton(int _x, int _y, int _width, int _height, V1[][] _animations )
        {
            m_current = m_orig = new Rectangle(_x, _y, _width, _height);

            m_speeds = new float[_animations.Length][];
            m_sizes = new float[_animations.Length][];
            for (int i = 0; i < _animations.Length; i++)
            {
                m_speeds[i] = new float[_animations[i].Length];
                m_sizes[i] = new float[_animations[i].Length];
                for( int j = 0; j< _animations[i].Length; j++)
                {
                    m_sizes[i][j] = (float)(_animations[i][j].value);
                    m_speeds[i][j] = (float)(_animations[i][j].speed);
                }
            }
        }

        public void SetPosition(int _x, int _y, int _width, int _height)
        {
            // Resets the animated size to the rest size but keeps the keyframe index, so the next
            // Tick continues from the same keyframe.
            m_current = m_orig = new Rectangle(_x, _y, _width, _height);
        }

        internal Rectangle GetRectangle()
        {
            // Fractional coordinates are truncated toward zero.
            return new Rectangle((int)m_current.X, (int)m_current.Y, (int)m_current.Width, (int)m_current.Height);
        }
        internal Rectangle GetOriginalRectangle()
        {
            return new Rectangle((int)m_orig.X, (int)m_orig.Y, (int)m_orig.Width, (int)m_orig.Height);
        }

        internal void Mouse(int _x, int _y, bool _b)
        {
            // Hit-testing uses the rest rectangle, so a grown or shrunk button still reacts over
            // the same area.
            SetContainsMouse(m_orig.Contains(_x, _y), _b);
            //
            // kell-e animálni, hovered állapotba lépünk
            //
            if( GetContainsMouse())
            {
                if( _b )
                {
                    m_state = AnimatedButtonState.Pushed;
                }
                else
                {
                    m_state = AnimatedButtonState.Hovered;
                }
            }
            else
            {
                m_state = AnimatedButtonState.Normal;
            }
            
        }

        private bool GetContainsMouse()
        {
            return m_containsMouse;
        }

        private void SetContainsMouse(bool _containsMouse, bool _containsMouseIsPressed)
        {
            // Restarts the row when the mouse enters or leaves, or when the button changes while
            // inside; pressing or releasing outside does not restart it.
            if (m_containsMouse != _containsMouse || (m_containsMouseIsPressed != _containsMouseIsPressed && m_containsMouse))
            {
                // Counts Tick steps since the last restart, alongside the keyframe index.
                m_animationCount = 0;
                m_animCount = 0;
            }
            m_containsMouse = _containsMouse;
            m_containsMouseIsPressed = _containsMouseIsPressed;
        }

        int m_animationCount;

        internal void Tick()
        {
            float destWidth = m_orig.Width;
            float destHeight = m_orig.Height;
            float currWidth = m_current.Width;
            float currHeight = m_current.Height;
            int row = 0;
            if (m_containsMouse)
            {
                if (m_containsMouseIsPressed == true)
                {
                    row = 2;
                }
                else
                {
                    row = 1;
                }
            }
            else
            {
                row = 0;
            }
            // Once every keyframe of the row is reached, Tick does nothing and the button keeps
            // its last size.
            if (m_animCount < m_sizes[row].Length)
            {
                destWidth = destWidth * m_sizes[row][m_animCount];
                destHeight = destHeight * m_sizes[row][m_animCount];
                // Example: rest width 100, factor 1.2 gives a target of 120. With the current
                // width 100 and speed 3, the next width is (300+120)/4 = 105, then 108.75; when
                // the difference is under 1 it snaps to 120.
                if (Math.Round(currWidth) != Math.Round(destWidth))
                {
                    float speed = m_speeds[row][m_animCount];
                    // A weighted average of the current and target widths: a larger speed moves a
                    // smaller fraction of the gap on each tick.
                    currWidth = ((currWidth * speed) + destWidth) / (speed + 1);
                    currHeight = ((currHeight * speed) + destHeight) / (speed + 1);
                    // A squared difference under 1 means within one pixel. Height snaps with
                    // width, so both land exactly on the target.
                    if ((((currWidth - destWidth) * (currWidth - destWidth)) < 1))
                    {
                        currWidth = destWidth;
                        currHeight = destHeight;
                    }
                }
                else
                {
                    // A keyframe is counted as reached only on a tick that leaves the size
                    // unchanged; the next tick eases toward the following keyframe.
                    m_animCount++;
                }
                m_current.Width = currWidth;
                m_current.Height = currHeight;
                // Recentres on the rest rectangle, for example rest X 10, width 100 and current
                // width 120 give X = 10 + (100-120)/2 = 0.
                m_current.X = (float)Math.Round((m_orig.X + (m_orig.Width - m_current.Width) / 2), 0);
                m_current.Y = (float)Math.Round((m_orig.Y + (m_orig.Height - m_current.Height) / 2), 0);
                m_animationCount++;
            }
        }

        internal string Debug()
        {
            return "";
        }

        internal void Move(int _x, int _y)
        {
            // The current rectangle takes the new corner even while scaled; the next Tick that
            // changes size recentres it on the moved rest rectangle.
            m_current.X = m_orig.X = _x;
            m_current.Y = m_orig.Y = _y;
        }
    }
}
