/*
 * Turns image files, colours and numbered frame sequences into Direct3D textures and keeps them in
 * tables by id. Each TextureWrap constructor builds a GDI+ bitmap or a byte stream in memory and
 * passes it to TextureLoader.FromStream. It stores the texture's full size in m_width and m_height
 * and the area actually drawn in m_originalWidth and m_originalHeight. TextureManager reads a list
 * file to create textures and Animation entries, and replaces its background and rubber textures
 * on request. It can also rewrite a texture's pixels into a shadow under a lock, and DeleteTexture
 * disposes a texture as it removes it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace DXGameBase
{
    public class TextureWrap
    {
        /// <summary>
        /// Key under which TextureManager stores this texture; each constructor sets it from its id
        /// argument.
        /// </summary>
        public string m_textureID;
        private string m_fileName;
        public Microsoft.DirectX.Direct3D.Texture m_texture;
        /// <summary>
        /// Size of the Direct3D texture itself; several constructors round it up to a power-of-two
        /// square, so it can exceed the drawn image.
        /// </summary>
        public int m_width;
        public int m_height;
        /// <summary>
        /// Size of the image area at the top-left of the texture; the extra copies made by the
        /// keep-original constructors lie below it.
        /// </summary>
        public int m_originalWidth;
        public int m_originalHeight;
        /// <summary>
        /// Size of one frame; only the frame-sequence constructor sets these, taking them from
        /// frame 0.
        /// </summary>
        public int m_tileWidth;
        public int m_tileHeight;
        /// <summary>
        /// Frame count and layout flag, likewise set only by the frame-sequence constructor.
        /// </summary>
        public int m_count;
        public bool m_storeMatrix;

        /// <summary>
        /// Decodes the file as it is, at the size given in its header, with a single mip level. If
        /// the file is missing, it shows a message box and leaves m_texture null and every size
        /// zero.
        /// </summary>
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, string _path, string _fileName)
        {
            m_textureID = _textureID;
            m_fileName = _fileName;

            int mipmaplevels = 1;

            if (!File.Exists(_path + _fileName))
            {
                MessageBox.Show("Cannot open the file " + _path + _fileName + "!");
            }
            else
            {
                MemoryStream ms = new MemoryStream();

                byte[] bytes = File.ReadAllBytes(_path + _fileName);
                // Any name containing .cut or .png, anywhere in it, has bytes 1 to 3 of the data
                // overwritten before decoding.
                if ((_fileName.Contains(".cut")) || (_fileName.Contains(".png")))
                {
                    bytes[1] = 80;
                    bytes[2] = 78;
                    bytes[3] = 71;
                }
                ms.Write(bytes, 0, bytes.Length);
                ms.Position = 0;

                // Reading the header advances the stream, so the stream is rewound before the full
                // load below.
                ImageInformation info = TextureLoader.ImageInformationFromStream(ms);
                m_width = info.Width;
                m_height = info.Height;
                m_originalWidth = m_width;
                m_originalHeight = m_height;

                ms.Position = 0;

                // The size comes from the header, so this texture is not padded and m_width equals
                // m_originalWidth.
                m_texture = TextureLoader.FromStream(_device, ms, info.Width, info.Height, mipmaplevels, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0, ref info);

                ms.Dispose();
            }
        }

        // create a blank texture of size _size
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, System.Drawing.Size _size)
        {
            m_textureID = _textureID;
            m_fileName = "";

            m_width = _size.Width;
            m_height = _size.Height;
            m_originalWidth = m_width;
            m_originalHeight = m_height;

            // The bitmap is filled over its whole size with ForestGreen at alpha 128, and that
            // size is used without padding.
            Bitmap bm = new Bitmap(_size.Width, _size.Height);

            MemoryStream ms = new MemoryStream();

            Graphics g = Graphics.FromImage(bm);
            SolidBrush brush = new SolidBrush (Color.FromArgb(128, Color.ForestGreen));

            g.FillRectangle (brush, 0, 0, _size.Width, _size.Height);

            // The bitmap reaches the loader as BMP bytes in a stream, the same route every
            // in-memory constructor here takes.
            bm.Save(ms, ImageFormat.Bmp);

            ms.Position = 0;

            m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

            brush.Dispose();
            bm.Dispose();
            g.Dispose();
            ms.Dispose();
        }

        /// <summary>
        /// Copies the file into the top-left of a power-of-two square texture. With _keepOriginal
        /// it also reserves 265 rows beneath the image for two smaller copies. Once the texture
        /// exists, it recolours the image area with a warm tint while the copies keep their
        /// colours. A missing file shows a message box and leaves m_texture null.
        /// </summary>
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, string _path, string _fileName, bool _keepOriginal)
        {
            m_textureID = _textureID;
            m_fileName = _fileName;

            if (!File.Exists(_path + _fileName))
            {
                MessageBox.Show("Cannot open the file " + _path + _fileName + "!");
            }
            else
            {
                Bitmap current = new Bitmap(_path + _fileName);

                m_originalWidth = current.Width;
                m_originalHeight = current.Height;

                int tmp = 1;

                // Doubles until the square covers the width and the height plus any reserved rows:
                // a 200x100 image gives 256, or 512 with _keepOriginal, since 100 + 265 = 365.
                while ((tmp < current.Width) || (tmp < current.Height + (_keepOriginal ? 265 : 0)))
                {
                    tmp *= 2;
                }

                m_width = tmp;
                m_height = tmp;

                Bitmap textureversion = new Bitmap(tmp, tmp);

                MemoryStream ms = new MemoryStream();

                Graphics g = Graphics.FromImage(textureversion);
                g.DrawImage(current, new Rectangle(0, 0, m_originalWidth, m_originalHeight));
                if (_keepOriginal)
                {
                    // Both copies are drawn just below the image, side by side, stretched to
                    // 354x265 and 120x90.
                    g.DrawImage(current, 0, current.Height, 354, 265);
                    g.DrawImage(current, 354, current.Height, 120, 90);
                }

                textureversion.Save(ms, ImageFormat.Bmp);

                ms.Position = 0;

                m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

                ms.Dispose();
                g.Dispose();
                current.Dispose();
                textureversion.Dispose();

                // The tint is applied to the loaded Direct3D texture through a locked rectangle
                // that covers the whole texture.
                if (_keepOriginal)
                {
                    Rectangle rect = new Rectangle(0, 0, tmp, tmp);

                    int[] lockSize = new int[2];
                    lockSize[0] = rect.Height;
                    lockSize[1] = rect.Width;

                    // The shape array is given as rows then columns, matching how the bitmap is
                    // indexed as [row, column], and covers the whole locked rectangle so that
                    // its rows match the texture's.
                    uint[,] bitmap = (uint[,])m_texture.LockRectangle(typeof(uint), 0, rect, LockFlags.None, lockSize);

                    for (int j = 0; j < rect.Height; j++)
                    {
                        for (int i = 0; i < rect.Width; i++)
                        {
                            // Only pixels inside the original image area change; the copies below
                            // and the padding stay as loaded.
                            if ((j < m_originalHeight) && (i < m_originalWidth))
                            {
                                int p = (int)bitmap[j, i];

                                int a = Color.FromArgb(p).A;
                                int r = Color.FromArgb(p).R;
                                int g2 = Color.FromArgb(p).G;
                                int b = Color.FromArgb(p).B;

                                // Averages the three channels and raises the result by a third
                                // when that stays within 255; red and green then get 90 and 60
                                // added, capped at 255. A grey of 150 becomes 200, giving (255,
                                // 255, 200); a grey of 60 becomes 80, giving (170, 140, 80). Alpha
                                // is kept.
                                int lum = (r + g2 + b) / 3;

                                if (lum * 4 / 3 <= 255)
                                {
                                    lum = lum * 4 / 3;
                                }

                                bitmap[j, i] = (uint)Color.FromArgb(a, Math.Min(lum + 90, 255), Math.Min(lum + 60, 255), lum).ToArgb();
                            }
                        }
                    }

                    // The lock must be released before the texture can be drawn.
                    m_texture.UnlockRectangle(0);

                    bitmap = null;
                }

                // Forces a full collection after the large bitmaps have been disposed.
                System.GC.Collect();
            }
        }

        private static void SetQuality(ref Graphics _gr)
        {
            _gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            _gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            _gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            _gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            _gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        }

        /// <summary>
        /// Works like the keep-original constructor above, but first resizes the file to _scaledW x
        /// _scaledH; that resized image is what gets placed, copied and measured. No tint is
        /// applied.
        /// </summary>
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, string _path, string _fileName, int _scaledW, int _scaledH, bool _keepOriginal)
        {
            m_textureID = _textureID;
            m_fileName = _fileName;

            if (!File.Exists(_path + _fileName))
            {
                MessageBox.Show("Cannot open the file " + _path + _fileName + "!");
            }
            else
            {
                // current holds the image we've just loaded
                Bitmap current = new Bitmap(_path + _fileName);

                // make sure we draw using the best quality settings available.
                Graphics gcurrent = Graphics.FromImage(current);
                SetQuality(ref gcurrent);

                // holds a re-sized version of the image.
                Bitmap scaled = new Bitmap(_scaledW, _scaledH);
                Rectangle rectR = new Rectangle(0, 0, current.Width, current.Height);
                Graphics gs = Graphics.FromImage(scaled);
                SetQuality(ref gs);
                // The transform scales the full-size drawing into the new bitmap. An 800x600 file
                // scaled to 400x300 uses factors of 0.5 and 0.5, so drawing at the source
                // rectangle fills the bitmap exactly.
                gs.ScaleTransform((float)_scaledW / (float)current.Width, (float)_scaledH / (float)current.Height);
                gs.DrawImage(current, rectR);

                // From here on the scaled size counts as the original size, so in the example
                // above callers see 400x300.
                m_originalWidth = _scaledW;
                m_originalHeight = _scaledH;

                int newTexturePower2widthAndHeight = 1;

                // With _keepOriginal, a 400x300 result needs 300 + 265 = 565 rows, so the square
                // becomes 1024.
                while ((newTexturePower2widthAndHeight < scaled.Width) || (newTexturePower2widthAndHeight < scaled.Height + (_keepOriginal ? 265 : 0)))
                {
                    newTexturePower2widthAndHeight *= 2;
                }

                m_width = newTexturePower2widthAndHeight;
                m_height = newTexturePower2widthAndHeight;

                // texture holds the final re-size version placed into the top-left corner of the
                // larger texture version.
                Bitmap textureversion = new Bitmap(newTexturePower2widthAndHeight, newTexturePower2widthAndHeight);

                // transfer the scaled version into the texture version.
                MemoryStream ms = new MemoryStream();

                Graphics g = Graphics.FromImage(textureversion);
                g.DrawImage(scaled, new Rectangle(0, 0, m_originalWidth, m_originalHeight));
                if (_keepOriginal)
                {
                    g.DrawImage(scaled, 0, scaled.Height, 354, 265);
                    g.DrawImage(scaled, 354, scaled.Height, 120, 90);
                }

                textureversion.Save(ms, ImageFormat.Bmp);

                ms.Position = 0;

                // finally load the texture into a directX texture and dispose of old stuff.
                m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

                gcurrent.Dispose();
                current.Dispose();
                ms.Dispose();
                gs.Dispose();
                scaled.Dispose();
                g.Dispose();
                scaled.Dispose();
                textureversion.Dispose();

                System.GC.Collect();
            }
        }

        /// <summary>
        /// Loads frames named _fileNamePrefix plus 0 to _count - 1 plus _ext from _path, and packs
        /// them into one texture. They go in a single row, or in a square grid when _storeMatrix is
        /// set. The finished sheet is also written back to _path under the prefix followed by s.
        /// </summary>
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, string _path, string _fileNamePrefix, string _ext, int _count, bool _storeMatrix)
        {
            m_textureID = _textureID;
            m_fileName = _fileNamePrefix + "0" + _ext;
            m_count = _count;
            m_storeMatrix = _storeMatrix;

            // The frames are looked for in _path. If the first is not found, the constructor
            // returns and m_texture stays null.
            if (!File.Exists(_path + m_fileName))
            {
                return;
            }

            // Every frame is drawn at the size of frame 0, stretched if its own size differs.
            ImageInformation info = TextureLoader.ImageInformationFromFile(_path + m_fileName);
            m_tileWidth = info.Width;
            m_tileHeight = info.Height;

            int up;
            int across;

            if (!_storeMatrix)
            {
                m_originalWidth = info.Width * _count;
                m_originalHeight = info.Height;
                up = 1;
                across = _count;
            }
            else
            {
                // The grid side is the rounded-up square root, so 10 frames give a 4 by 4 grid
                // with six cells left empty.
                up = across = (int)Math.Ceiling(Math.Sqrt(_count));
                m_originalWidth = info.Width * across;
                m_originalHeight = info.Height * up;
            }

            int tmp = 1;

            // Pads to a power-of-two square that holds the whole sheet; a strip of ten 32x32
            // frames is 320 wide, so the square is 512.
            while ((tmp < m_originalWidth) || (tmp < m_originalHeight))
            {
                tmp *= 2;
            }

            m_width = tmp;
            m_height = tmp;

            Bitmap textureversion = new Bitmap(tmp, tmp);
            Graphics g = Graphics.FromImage(textureversion);

            MemoryStream ms = new MemoryStream();

            for (int j = 0; j < _count; j++)
            {
                // The frame number is appended without padding, so the names run from prefix9 to
                // prefix10. Bitmap throws if a later frame is missing.
                Bitmap current = new Bitmap(_path + _fileNamePrefix + j + _ext);
                if (_storeMatrix)
                {
                    // Frame j goes to column j % across and row j / up; with a side of 4, frame 9
                    // sits at column 1, row 2.
                    g.DrawImage(current, (j%across) * m_tileWidth, (j / up) * m_tileHeight, m_tileWidth, m_tileHeight);
                }
                else
                {
                    g.DrawImage(current, (j % across) * m_tileWidth, 0, m_tileWidth, m_tileHeight);
                }
                current.Dispose();
            }

            textureversion.Save(ms, ImageFormat.Bmp);
            // Writes the sheet to disk as well, on every construction, replacing any earlier file
            // of that name.
            textureversion.Save(_path + _fileNamePrefix+"s"+_ext);

            ms.Position = 0;

            m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

            g.Dispose();
            textureversion.Dispose();
            ms.Dispose();
        }

        // create a blank texture of colour _colour
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, Color _colour)
        {
            m_textureID = _textureID;
            m_fileName = "";

            // Makes a fixed 32x32 square filled with the colour, keeping the colour's alpha as
            // given.
            m_width = 32;
            m_height = 32;
            m_originalWidth = m_width;
            m_originalHeight = m_height;

            Bitmap bm = new Bitmap(m_width, m_height);

            MemoryStream ms = new MemoryStream();

            Graphics g = Graphics.FromImage(bm);
            SolidBrush brush = new SolidBrush(_colour);

            g.FillRectangle(brush, 0, 0, m_width, m_height);

            bm.Save(ms, ImageFormat.Bmp);
            brush.Dispose();

            ms.Position = 0;

            m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

            g.Dispose();
            bm.Dispose();
            ms.Dispose();
        }

        // create a texture of the pattern _pattern tinted with colour _colour
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, string _path, string _pattern, Color _colour, Size _size)
        {
            m_textureID = _textureID;
            m_fileName = "";

            // The pattern is always read as a .png file from _path. A missing file makes Bitmap
            // throw, with no message box as in the file constructors.
            Bitmap img = new Bitmap(_path + _pattern + ".png");

            // A zero width asks for automatic sizing: a power-of-two square over the pattern
            // image, whose own size becomes the drawn area. A 100x60 pattern gives 128x128 with
            // 100x60 drawn.
            if (_size.Width == 0)
            {
                int tmp = 1;
                while ((tmp < img.Width) || (tmp < img.Height))
                {
                    tmp *= 2;
                }

                m_width = tmp;
                m_height = tmp;
                m_originalWidth = img.Width;
                m_originalHeight = img.Height;
            }
            else
            {
                // An explicit size is used as given, without padding, and the pattern is tiled to
                // fill it.
                m_width = _size.Width;
                m_height = _size.Height;
                m_originalWidth = _size.Width;
                m_originalHeight = _size.Height;
            }

            Bitmap bm = new Bitmap(m_width, m_height);

            MemoryStream ms = new MemoryStream();

            Graphics g = Graphics.FromImage(bm);
            SolidBrush brush = new SolidBrush(_colour);
            TextureBrush imageBrush = new TextureBrush(img);

            // The pattern is tiled first and the colour is drawn over it, so with
            // ChangeBackground's alpha of 128 the pattern comes out half-tinted by the colour.
            g.FillRectangle(imageBrush, 0, 0, m_originalWidth, m_originalHeight);
            g.FillRectangle(brush, 0, 0, m_originalWidth, m_originalHeight);

            bm.Save(ms, ImageFormat.Bmp);
            imageBrush.Dispose();
            brush.Dispose();

            ms.Position = 0;

            m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

            g.Dispose();
            bm.Dispose();

            img.Dispose();
            ms.Dispose();
        }

        // create a blank texture of size _size
        public TextureWrap(Microsoft.DirectX.Direct3D.Device _device, string _textureID, Color _colour, Size _size)
        {
            m_textureID = _textureID;
            m_fileName = "";

            // Uses the size as given, with no power-of-two rounding; ChangeRubber calls this with
            // 64x64.
            m_width = _size.Width;
            m_height = _size.Height;
            m_originalWidth = _size.Width;
            m_originalHeight = _size.Height;

            Bitmap bm = new Bitmap(m_width, m_height);

            MemoryStream ms = new MemoryStream();

            Graphics g = Graphics.FromImage(bm);
            SolidBrush brush = new SolidBrush(_colour);

            g.FillRectangle(brush, 0, 0, m_width, m_height);

            bm.Save(ms, ImageFormat.Bmp);

            brush.Dispose();

            ms.Position = 0;

            m_texture = TextureLoader.FromStream(_device, ms, m_width, m_height, 1, 0, Format.A8R8G8B8, Pool.Default, Filter.Linear, Filter.Linear, 0);

            g.Dispose();
            bm.Dispose();
            ms.Dispose();
        }
    }

    public class TextureManager
    {
        private Dictionary<string, Animation> m_animations;
        /// <summary>
        /// Entries from the list file are keyed by lower-cased ids. Ids added through AddTexture,
        /// AddAnimation and the Change methods are used as given.
        /// </summary>
        private Dictionary<string, TextureWrap> m_textures;

        /// <summary>
        /// Directory of the list file, kept so ChangeBackground can find pattern images there.
        /// </summary>
        private string m_path = "";

        public TextureManager(Microsoft.DirectX.Direct3D.Device _device, string _path, string _fileName)
        {
            m_textures = new Dictionary<string, TextureWrap>();
            m_animations = new Dictionary<string, Animation>();
            m_path = _path;

            // Any exception, such as a missing file, a bad number or a repeated id, ends the
            // reading silently; entries added before it stay.
            try
            {
                // Open the file containing the location of the images and animations.
                string[] lines = File.ReadAllLines(_path + _fileName);

                // For each line, create a new texture or animation.
                foreach (string line in lines)
                {
                    string trimmed = line.Trim();

                    // Split() keeps empty entries, so fields must be separated by single
                    // whitespace characters for the indexes below to line up.
                    string[] parts = trimmed.Split();

                    // A blank line splits to one empty field and is skipped by the length test
                    // before Substring runs. Lines starting with # are comments.
                    if ((parts != null) && (parts.Length > 1) && (trimmed.Substring(0, 1) != "#"))
                    {
                        if (parts[0].ToLower() == "texture")
                        {
                            m_textures.Add(parts[2].ToLower(), new TextureWrap(_device, parts[2].ToLower(), _path, parts[1]));
                        }
                        else if (parts[0].ToLower() == "animation")
                        {
                            Rectangle rect = new Rectangle();

                            // The format is: animation <id> <third field> <x> <y> <width>
                            // <height>. The third field is passed lower-cased to Animation along
                            // with the rectangle.
                            rect.X = int.Parse(parts[3]);
                            rect.Y = int.Parse(parts[4]);
                            rect.Width = int.Parse(parts[5]);
                            rect.Height = int.Parse(parts[6]);

                            m_animations.Add(parts[1].ToLower(), new Animation(parts[1].ToLower(), parts[2].ToLower(), rect));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the texture into its own shadow in place. Every pixel with alpha above 10 becomes
        /// black at half that alpha (200 becomes 100), and fainter pixels are left as they are. An
        /// unknown id throws KeyNotFoundException.
        /// </summary>
        public void CreateShadows(string _textureID)
        {

            // The lock covers the whole texture, including any padding, with the shape given as
            // rows then columns to match bitmap[row, column].
            Rectangle rect = new Rectangle(0, 0, m_textures[_textureID].m_width, m_textures[_textureID].m_height);

            int[] lockSize = new int[2];
            lockSize[0] = rect.Height;
            lockSize[1] = rect.Width;

            uint[,] bitmap = (uint[,])m_textures[_textureID].m_texture.LockRectangle(typeof(uint), 0, rect, LockFlags.None, lockSize);

            for (int j = 0; j < rect.Height; j++)
            {
                for (int i = 0; i < rect.Width; i++)
                {
                    int spix = (int)bitmap[j, i];
                    int aval = Color.FromArgb(spix).A;

                    if (aval > 10)
                    {
                        bitmap[j, i] = (uint)Color.FromArgb(aval / 2, 0, 0, 0).ToArgb();
                    }
                }
            }

            m_textures[_textureID].m_texture.UnlockRectangle(0);
        }

        /// <summary>
        /// Replaces the texture stored as pattern_img with the pattern tinted by palette entry
        /// _colour at alpha 128, sized automatically. The old texture is deleted first because Add
        /// would throw on the existing key.
        /// </summary>
        public void ChangeBackground(Microsoft.DirectX.Direct3D.Device _device, int _colour, string _pattern)
        {
            if (m_textures.ContainsKey("pattern_img"))
            {
                DeleteTexture("pattern_img");
            }

            // _colour must be 0 to 17, the indexes of s_colours; any other value throws.
            TextureWrap t = new TextureWrap(_device, "pattern_img", m_path, _pattern, Color.FromArgb(128, s_colours[_colour]), new Size(0, 0));

            m_textures.Add("pattern_img", t);
        }

        /// <summary>
        /// Replaces rubber_img with a 64x64 square of the colour given as a packed ARGB integer,
        /// with its alpha forced to 128.
        /// </summary>
        public void ChangeRubber(Microsoft.DirectX.Direct3D.Device _device, int _colour)
        {
            if (m_textures.ContainsKey("rubber_img"))
            {
                DeleteTexture("rubber_img");
            }

            TextureWrap t = new TextureWrap(_device, "rubber_img", Color.FromArgb(128, Color.FromArgb(_colour)), new Size(64, 64));

            m_textures.Add("rubber_img", t);
        }


        /// <summary>
        /// Disposes the Direct3D texture before dropping the entry; an unknown id does nothing.
        /// </summary>
        public void DeleteTexture(string _id)
        {
            if (m_textures.ContainsKey(_id))
            {
                if (m_textures[_id].m_texture != null)
                {
                    m_textures[_id].m_texture.Dispose();
                }
                m_textures.Remove(_id);
            }
        }

        /// <summary>
        /// Only removes the entry; nothing is disposed, and an unknown id does nothing.
        /// </summary>
        public void DeleteAnimation(string _id)
        {
            m_animations.Remove(_id);
        }

        /// <summary>
        /// An unknown id shows a message box and returns null, so callers must check the result.
        /// Lookups are case-sensitive.
        /// </summary>
        public Animation GetAnimation(string _animation)
        {
            if (m_animations.ContainsKey(_animation))
            {
                return m_animations[_animation];

            }
            MessageBox.Show("Unknown animation " + _animation);
            return null;
        }

        /// <summary>
        /// Follows the same rule as GetAnimation: ids loaded from the file are lower-case, and a
        /// miss shows a message box and returns null.
        /// </summary>
        public TextureWrap GetTexture(string _texture)
        {
            if (m_textures.ContainsKey(_texture))
            {
                return m_textures[_texture];
            }
            MessageBox.Show("Unknown texture " + _texture);
            return null;
        }

        /// <summary>
        /// If the id is already present, the existing texture is kept and the new one is ignored
        /// without being disposed.
        /// </summary>
        public void AddTexture(string _textureID, TextureWrap _texture)
        {
            if (!m_textures.ContainsKey(_textureID))
            {
                m_textures.Add(_textureID, _texture);
            }
        }

        /// <summary>
        /// If the id is already present, its existing animation is kept.
        /// </summary>
        public void AddAnimation(string _animationID, Animation _animation)
        {
            if (!m_animations.ContainsKey(_animationID))
            {
                m_animations.Add(_animationID, _animation);
            }
        }

        /// <summary>
        /// Background tint palette indexed by ChangeBackground, which replaces each entry's alpha
        /// with 128.
        /// </summary>
        private static Color[] s_colours = { Color.FromArgb(202, 28, 28),
                               Color.FromArgb(0, 128, 0),
                               Color.FromArgb(128, 128, 255),
                               Color.FromArgb(128, 255, 128),
                               Color.FromArgb(255, 255, 128),
                               Color.FromArgb(255, 186, 125),
                               Color.FromArgb(255, 128, 255),
                               Color.FromArgb(0, 192, 192),
                               Color.FromArgb(128, 128, 0),
                               Color.FromArgb(154, 97, 185),
                               Color.FromArgb(97, 144, 185),
                               Color.FromArgb(185, 97, 151),
                               Color.FromArgb(213, 195, 135),
                               Color.FromArgb(0, 0, 192),
                               Color.FromArgb(100, 192, 0),
                               Color.FromArgb(192, 0, 108),
                               Color.FromArgb(192, 76, 0),
                               Color.FromArgb(128, 128, 128)
                             };
    }
}
