// Stand-in for Managed DirectX's Direct3D: a software renderer on System.Drawing. Textures keep
// real texels (32-bit ARGB bitmaps), sprites are painted onto the device's back buffer, and
// Present shows that buffer in the window the device was made for.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum Format { A8R8G8B8 }
    public enum Pool { Default, Managed }
    public enum Filter { Point, Linear }
    public enum LockFlags { None }
    public enum Usage { None }

    /// <summary>
    /// Only width and height are kept here; the real structure also carries depth, mip levels,
    /// format, resource type and file format.
    /// </summary>
    public struct ImageInformation
    {
        public int Width;
        public int Height;
    }

    public class Device
    {
        internal Control m_target;
        internal Bitmap m_backBuffer;
        internal Graphics m_graphics;

        /// <summary>
        /// Only the target window is taken. The real constructor also takes the adapter, device
        /// type, create flags and present parameters.
        /// </summary>
        public Device(Control _target)
        {
            m_target = _target;
        }

        /// <summary>
        /// Fills the back buffer, made anew at the window's client size when that changed.
        /// </summary>
        public void Clear(Color _color)
        {
            Size size = new Size(Math.Max(1, m_target.ClientSize.Width), Math.Max(1, m_target.ClientSize.Height));
            if (m_backBuffer == null || m_backBuffer.Size != size)
            {
                if (m_backBuffer != null)
                {
                    m_graphics.Dispose();
                    m_backBuffer.Dispose();
                }
                m_backBuffer = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                m_graphics = Graphics.FromImage(m_backBuffer);
            }
            m_graphics.ResetTransform();
            m_graphics.Clear(_color);
        }

        public void Present()
        {
            using (Graphics g = m_target.CreateGraphics())
            {
                g.DrawImageUnscaled(m_backBuffer, 0, 0);
            }
        }
    }

    public class Sprite
    {
        private Device m_device;
        public Matrix Transform = Matrix.Identity;

        public Sprite(Device _device)
        {
            m_device = _device;
        }

        /// <summary>
        /// Paints the source rectangle (Rectangle.Empty: the whole texture) at _position - _center,
        /// through Transform, with every channel, alpha included, scaled by _color.
        /// </summary>
        public void Draw(Texture _texture, Rectangle _srcRect, Vector3 _center, Vector3 _position, Color _color)
        {
            // The sprite is painted on the back buffer at once, with no Begin and End around it.
            // The real Sprite rejects a Draw made outside Begin and End.
            if (_texture == null)
            {
                throw new ArgumentNullException("_texture");
            }
            if (_srcRect == Rectangle.Empty)
            {
                _srcRect = new Rectangle(0, 0, _texture.m_bitmap.Width, _texture.m_bitmap.Height);
            }
            // A transform that flattens the sprite (a zero scale) draws nothing.
            if (_srcRect.Width <= 0 || _srcRect.Height <= 0 || _color.A == 0 || Transform.M11 * Transform.M22 - Transform.M12 * Transform.M21 == 0)
            {
                return;
            }
            Graphics g = m_device.m_graphics;
            // Only the 2D part of Transform is used: M11, M12, M21, M22 and the M41, M42 shift.
            // Direct3D applies the whole 4x4 matrix, z and perspective included.
            g.Transform = new System.Drawing.Drawing2D.Matrix(Transform.M11, Transform.M12, Transform.M21, Transform.M22, Transform.M41, Transform.M42);
            RectangleF dest = new RectangleF(_position.X - _center.X, _position.Y - _center.Y, _srcRect.Width, _srcRect.Height);
            if (_color.ToArgb() == Color.White.ToArgb())
            {
                g.DrawImage(_texture.m_bitmap, dest, _srcRect, GraphicsUnit.Pixel);
                return;
            }
            ColorMatrix tint = new ColorMatrix();
            tint.Matrix00 = _color.R / 255f;
            tint.Matrix11 = _color.G / 255f;
            tint.Matrix22 = _color.B / 255f;
            tint.Matrix33 = _color.A / 255f;
            // libgdiplus applies the matrix to the whole image it is given, and its points overload
            // ignores the world transform: a copy of the source rectangle alone is drawn into a
            // destination rectangle.
            Rectangle part = Rectangle.Intersect(_srcRect, new Rectangle(0, 0, _texture.m_bitmap.Width, _texture.m_bitmap.Height));
            if (part.Width <= 0 || part.Height <= 0)
            {
                return;
            }
            Rectangle target = new Rectangle((int)Math.Round(dest.X) + part.X - _srcRect.X, (int)Math.Round(dest.Y) + part.Y - _srcRect.Y, part.Width, part.Height);
            using (Bitmap source = _texture.m_bitmap.Clone(part, PixelFormat.Format32bppArgb))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(tint);
                g.DrawImage(source, target, 0, 0, part.Width, part.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }

    public class Texture : IDisposable
    {
        internal Bitmap m_bitmap;
        private Rectangle m_lockedRect;
        private uint[,] m_locked;

        internal Texture(Bitmap _bitmap)
        {
            m_bitmap = _bitmap;
        }

        /// <summary>
        /// Returns texels (_rect.X + i, _rect.Y + j) as [j, i] ARGB values in an array of _ranks
        /// {height, width}; UnlockRectangle writes the array back.
        /// </summary>
        public Array LockRectangle(Type _typeLock, int _level, Rectangle _rect, LockFlags _flags, params int[] _ranks)
        {
            // The type, level and flags are ignored; the rectangle is copied from the one bitmap
            // there is.
            m_lockedRect = _rect;
            m_locked = new uint[_ranks[0], _ranks[1]];
            int[] texels = Texels(ImageLockMode.ReadOnly, null);
            for (int j = 0; j < _ranks[0]; j++)
            {
                for (int i = 0; i < _ranks[1]; i++)
                {
                    int x = _rect.X + i;
                    int y = _rect.Y + j;
                    if (x >= 0 && y >= 0 && x < m_bitmap.Width && y < m_bitmap.Height)
                    {
                        m_locked[j, i] = (uint)texels[y * m_bitmap.Width + x];
                    }
                }
            }
            return m_locked;
        }

        public void UnlockRectangle(int _level)
        {
            int[] texels = Texels(ImageLockMode.ReadOnly, null);
            for (int j = 0; j < m_locked.GetLength(0); j++)
            {
                for (int i = 0; i < m_locked.GetLength(1); i++)
                {
                    int x = m_lockedRect.X + i;
                    int y = m_lockedRect.Y + j;
                    if (x >= 0 && y >= 0 && x < m_bitmap.Width && y < m_bitmap.Height)
                    {
                        texels[y * m_bitmap.Width + x] = (int)m_locked[j, i];
                    }
                }
            }
            Texels(ImageLockMode.WriteOnly, texels);
            m_locked = null;
        }

        /// <summary>
        /// Reads every texel, or writes _texels when given.
        /// </summary>
        internal int[] Texels(ImageLockMode _mode, int[] _texels)
        {
            Rectangle all = new Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height);
            BitmapData data = m_bitmap.LockBits(all, _mode, PixelFormat.Format32bppArgb);
            int[] texels = _texels ?? new int[all.Width * all.Height];
            for (int y = 0; y < all.Height; y++)
            {
                IntPtr row = new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride);
                if (_texels == null)
                {
                    Marshal.Copy(row, texels, y * all.Width, all.Width);
                }
                else
                {
                    Marshal.Copy(texels, y * all.Width, row, all.Width);
                }
            }
            m_bitmap.UnlockBits(data);
            return texels;
        }

        public void Dispose()
        {
            m_bitmap.Dispose();
        }
    }

    public static class TextureLoader
    {
        public static ImageInformation ImageInformationFromStream(Stream _stream)
        {
            long start = _stream.Position;
            ImageInformation info = Information(Decode(_stream));
            _stream.Position = start;
            return info;
        }

        public static ImageInformation ImageInformationFromFile(string _fileName)
        {
            using (FileStream stream = File.OpenRead(_fileName))
            {
                return Information(Decode(stream));
            }
        }

        public static Texture FromStream(Device _device, Stream _stream, int _width, int _height, int _mipLevels, Usage _usage, Format _format, Pool _pool, Filter _filter, Filter _mipFilter, int _colorKey)
        {
            // The device, mip levels, usage, format, pool and both filters are ignored, and any
            // resizing uses the GDI+ default interpolation. Direct3D honours these arguments.
            return Create(Decode(_stream), _width, _height, _colorKey);
        }

        public static Texture FromStream(Device _device, Stream _stream, int _width, int _height, int _mipLevels, Usage _usage, Format _format, Pool _pool, Filter _filter, Filter _mipFilter, int _colorKey, ref ImageInformation _srcInformation)
        {
            Bitmap image = Decode(_stream);
            _srcInformation = Information(image);
            return Create(image, _width, _height, _colorKey);
        }

        public static Texture FromFile(Device _device, string _fileName, int _width, int _height, int _mipLevels, Usage _usage, Format _format, Pool _pool, Filter _filter, Filter _mipFilter, int _colorKey, ref ImageInformation _srcInformation)
        {
            using (FileStream stream = File.OpenRead(_fileName))
            {
                Bitmap image = Decode(stream);
                _srcInformation = Information(image);
                return Create(image, _width, _height, _colorKey);
            }
        }

        private static ImageInformation Information(Bitmap _image)
        {
            ImageInformation info = new ImageInformation();
            info.Width = _image.Width;
            info.Height = _image.Height;
            return info;
        }

        /// <summary>
        /// Stretches the image to the asked size (0: its own) and makes the texels equal to the
        /// colour key (0: none) transparent black.
        /// </summary>
        private static Texture Create(Bitmap _image, int _width, int _height, int _colorKey)
        {
            if (_width <= 0) _width = _image.Width;
            if (_height <= 0) _height = _image.Height;
            if (_width != _image.Width || _height != _image.Height)
            {
                _image = Copy(_image, _width, _height);
            }
            Texture texture = new Texture(_image);
            if (_colorKey != 0)
            {
                int[] texels = texture.Texels(ImageLockMode.ReadOnly, null);
                for (int i = 0; i < texels.Length; i++)
                {
                    if (texels[i] == _colorKey) texels[i] = 0;
                }
                texture.Texels(ImageLockMode.WriteOnly, texels);
            }
            return texture;
        }

        private static Bitmap Copy(Image _image, int _width, int _height)
        {
            Bitmap copy = new Bitmap(_width, _height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.DrawImage(_image, new Rectangle(0, 0, _width, _height));
            }
            return copy;
        }

        /// <summary>
        /// Decodes any image System.Drawing reads into 32-bit ARGB. A 32-bit BMP is read here, as
        /// System.Drawing on Mono drops its alpha; one whose alpha is all 0 is taken as opaque.
        /// </summary>
        private static Bitmap Decode(Stream _stream)
        {
            MemoryStream ms = new MemoryStream();
            _stream.CopyTo(ms);
            byte[] b = ms.ToArray();
            if (b.Length > 54 && b[0] == 'B' && b[1] == 'M' && BitConverter.ToInt16(b, 28) == 32)
            {
                int offset = BitConverter.ToInt32(b, 10);
                int width = BitConverter.ToInt32(b, 18);
                int height = BitConverter.ToInt32(b, 22);
                int rows = Math.Abs(height);
                int[] texels = new int[width * rows];
                bool anyAlpha = false;
                for (int y = 0; y < rows; y++)
                {
                    int src = offset + (height > 0 ? rows - 1 - y : y) * width * 4;
                    for (int x = 0; x < width; x++)
                    {
                        texels[y * width + x] = BitConverter.ToInt32(b, src + x * 4);
                        anyAlpha |= b[src + x * 4 + 3] != 0;
                    }
                }
                for (int i = 0; !anyAlpha && i < texels.Length; i++)
                {
                    texels[i] |= unchecked((int)0xFF000000);
                }
                Texture texture = new Texture(new Bitmap(width, rows, PixelFormat.Format32bppArgb));
                texture.Texels(ImageLockMode.WriteOnly, texels);
                return texture.m_bitmap;
            }
            using (Image image = Image.FromStream(new MemoryStream(b)))
            {
                return Copy(image, image.Width, image.Height);
            }
        }
    }
}
