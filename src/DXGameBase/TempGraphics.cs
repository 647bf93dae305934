/*
 * Records Direct3D sprite drawing and transform calls as queued entries and replays them later on
 * a Sprite. Each recording method builds a new TempGraphics holding one operation and its
 * arguments, then appends it to a static list shared by every instance; the instance it is called
 * on is not changed. FlushBuffer replays that list in order on the given sprite and then empties
 * it, both under the list's lock, so recording and replay can happen on different threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace DXGameBase
{
    public class TempGraphics
    {
        /// <summary>
        /// Nothing has no recording method, and if replayed it reaches the throwing default case.
        /// </summary>
        enum Operations { Nothing, DrawImageDX, TransformDX, TransformResetDX, TransformScaleDX, TransformTranslateDX }
        /// <summary>
        /// Shared by all instances and also used as the lock object for every access.
        /// </summary>
        static List<TempGraphics> s_operationsListSynchronized = new List<TempGraphics>();

        /// <summary>
        /// Selects which of the fields below hold meaning; the rest keep their defaults.
        /// </summary>
        private Operations m_operation;
        private Texture m_texture;
        private Rectangle m_src;
        private Vector3 m_spriteCenter;
        private Vector3 m_spritePosition;
        private Color m_selectionColor;
        private float m_scaleX;
        private float m_scaleY;
        private float m_scaleZ;
        private float m_translateX;
        private float m_translateY;
        private float m_translateZ;
        private Matrix m_transform;

        /// <summary>
        /// The texture is only drawn at flush time, so it has to remain usable until then.
        /// </summary>
        internal void DrawImageDX(ref Texture _texture, Rectangle _src, Vector3 _spriteCenter, Vector3 _spritePosition, Color _selectionColor)
        {
            TempGraphics tmpG = new TempGraphics();

            tmpG.m_operation = Operations.DrawImageDX;
            tmpG.m_texture = _texture;
            tmpG.m_src = _src;
            tmpG.m_spriteCenter = _spriteCenter;
            tmpG.m_spritePosition = _spritePosition;
            tmpG.m_selectionColor = _selectionColor;

            AddOperation(tmpG);
        }

        internal void TransformResetDX()
        {
            TempGraphics tmpG = new TempGraphics();
            tmpG.m_operation = Operations.TransformResetDX;
            AddOperation(tmpG);
        }

        internal void TransformScaleDX(float _sx, float _sy, float _sz)
        {
            TempGraphics tmpG = new TempGraphics();
            tmpG.m_operation = Operations.TransformScaleDX;
            tmpG.m_scaleX = _sx;
            tmpG.m_scaleY = _sy;
            tmpG.m_scaleZ = _sz;
            AddOperation(tmpG);
        }

        internal void TransformTranslateDX(float _tx, float _ty, float _tz)
        {
            TempGraphics tmpG = new TempGraphics();
            tmpG.m_operation = Operations.TransformTranslateDX;
            tmpG.m_translateX = _tx;
            tmpG.m_translateY = _ty;
            tmpG.m_translateZ = _tz;
            AddOperation(tmpG);
        }

        internal void TransformDX(Matrix _transform)
        {
            TempGraphics tmpG = new TempGraphics();
            tmpG.m_operation = Operations.TransformDX;
            tmpG.m_transform = _transform;
            AddOperation(tmpG);
        }

        /// <summary>
        /// The sprite's Transform carries over from one entry to the next, so each transform entry
        /// affects every later draw until a reset or scale replaces it.
        /// </summary>
        private static void DrawTheList(ref List<TempGraphics> _operations, Sprite _sprite)
        {
            Matrix rectTransform;

            foreach (TempGraphics tmpG in _operations)
            {
                switch (tmpG.m_operation)
                {
                    case Operations.TransformDX:
                        // Appends the queued matrix after the current transform rather than
                        // replacing it.
                        rectTransform = _sprite.Transform;
                        rectTransform *= tmpG.m_transform;

                        _sprite.Transform = rectTransform;
                        break;

                    case Operations.DrawImageDX:
                        _sprite.Draw(tmpG.m_texture, tmpG.m_src, tmpG.m_spriteCenter, tmpG.m_spritePosition, tmpG.m_selectionColor);
                        break;

                    case Operations.TransformScaleDX:
                        // Scale starts from identity, discarding any earlier scale, translation or
                        // matrix.
                        _sprite.Transform = Matrix.Identity;
                        rectTransform = _sprite.Transform;
                        rectTransform.Scale(tmpG.m_scaleX, tmpG.m_scaleY, tmpG.m_scaleZ);
                        _sprite.Transform = rectTransform;
                        break;

                    case Operations.TransformResetDX:
                        _sprite.Transform = Matrix.Identity;
                        break;

                    case Operations.TransformTranslateDX:
                        rectTransform = _sprite.Transform;
                        // The translation is multiplied after the current transform, so queue a
                        // scale before a translate to keep both.
                        rectTransform *= Matrix.Translation(new Vector3(tmpG.m_translateX, tmpG.m_translateY, tmpG.m_translateZ));
                        _sprite.Transform = rectTransform;
                        break;
                    // An exception here leaves the list uncleared, so entries before the bad one
                    // are drawn again at the next flush.
                    default:
                        throw new Exception("Not implemented.");
                }
            }
        }

        private void AddOperation(TempGraphics _tmp)
        {
                // Locking keeps an append from happening while a flush is replaying or clearing
                // the list.
                lock (s_operationsListSynchronized)
                {
                    s_operationsListSynchronized.Add(_tmp);
                }
        }

        internal void FlushBuffer(Sprite _sprite)
        {
                // Replay and Clear share one lock, so no entry added after the replay can be
                // cleared unseen.
                lock (s_operationsListSynchronized)
                {
                    DrawTheList(ref s_operationsListSynchronized, _sprite);
                    s_operationsListSynchronized.Clear();
                }
        }
    }
}
