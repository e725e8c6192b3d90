/*
 * Holds an 8-bit grayscale image as a row-major byte array of width*height with no row padding,
 * the working format for custom filters. Load decodes an image file to Gray8 and turns it
 * according to a JPEG's orientation tag. AdaptAutoLevel stretches contrast in place.
 * SaveBinaryFile writes a 10-byte header followed by the raw pixels: two ASCII marker bytes,
 * big-endian 16-bit width and height, and four zero bytes. LoadBinaryFile needs an instance
 * already created at the expected size, because it checks the header against it.
 */
using System;

namespace ContentsManagementApp.Model
{
    public class GrayImageData
    {

        public int width;
        public int height;
        public byte[] gray;

        public GrayImageData(int _width, int _height)
        {
            width  = _width;
            height = _height;
            gray = new byte[width * height];
        }

        /// <summary>
        /// Deep copy into a new array, so changing one instance does not affect the other.
        /// </summary>
        public GrayImageData( GrayImageData src )
            : this( src.width, src.height )
        {
            Array.Copy( src.gray, gray, gray.Length );
        }

        /// <summary>
        /// histogram needs at least 256 entries, one per gray level. It is cleared first so a
        /// caller can reuse it.
        /// </summary>
        private void CalcHistogram( int[] histogram )
        {
            Array.Clear( histogram, 0, histogram.Length );

            int len = ((width) * (height));
            for (int i = 0; i < len; i++)
            {
                histogram[gray[i]]++;
            }
        }

        /// <summary>
        /// Finds the levels with 0.5% of the pixels below and above them (clip = count/200), maps
        /// that range linearly onto 0..255 and clamps the rest. For example, 10000 pixels give clip
        /// 50. With min 20 and max 220 the factor is 1.275, so 120 becomes 127, 10 becomes 0 and
        /// 230 becomes 255.
        /// </summary>
        public void AdaptAutoLevel()
        {
            // HSV変換済み画像
            int[] hist = new int[256];
            CalcHistogram( hist );

            int numOfPix = ((width) * (height));
            int clip = numOfPix / 200;

            // ひとまずランダムノイズを無視して固定パーセント点を取得
            int min = 0, max = 255;
            int sum = 0;
            // If clip is 0 (fewer than 200 pixels), the first bin already satisfies sum>=0, so
            // min=0 and max=255 and no change is made.
            for (int i = 0; i <= 255; i++)
            {
                sum += hist[i];
                if (sum >= clip)
                {
                    min = i;
                    break;
                }
            }
            sum = 0;
            for (int i = 255; i >= 0; i--)
            {
                sum += hist[i];
                if (sum >= clip)
                {
                    max = i;
                    break;
                }
            }
            int w = max - min;

            // Both clip points fall on one level, so the image becomes pure black if that level is
            // below 128, otherwise pure white.
            if (w == 0)
            {
                // 白とびか黒つぶれ
                byte fillcolor = (byte)(max < 128 ? 0 : 255);
                for (int i = 0; i < numOfPix; i++)
                {
                    gray[i] = fillcolor;
                }
                return;
            }
            else if (w == 255)
            {
                return;   //レベル補正の必要なし
            }

            double alpha = 255.0 / w;
            for (int i = 0; i < numOfPix; i++)
            {
                // The cast truncates toward zero, so 127.5 becomes 127, and -12.75 becomes -12
                // before clamping.
                int val = (int)((gray[i] - min) * alpha);
                if (val > 255)
                {
                    val = 255;
                }
                else if (val < 0)
                {
                    val = 0;
                }
                gray[i] = (byte)val;
            }
        }

        public static GrayImageData Load( string fileName )
        {
            using (System.IO.FileStream fs = new System.IO.FileStream( fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read ))
            {
                var bmpImg = new System.Windows.Media.Imaging.BitmapImage();
                short orientation = 0;

                bmpImg.BeginInit();
                bmpImg.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmpImg.StreamSource = fs;
                // For a JPEG the orientation tag is read from the same stream first, and the
                // stream is rewound so EndInit decodes from the start.
                if (ContentsFileFormatCheck.CheckJpegExtension( fileName ))
                {
                    orientation = GetOrientation( fs );
                    fs.Position = 0;
                }
                bmpImg.EndInit();
                // Closing here is possible because OnLoad has already decoded everything in
                // EndInit. A picture that decodes to zero size is reported below as
                // FileNotFoundException.
                fs.Close();

                if (bmpImg.PixelWidth < 1 || bmpImg.PixelHeight < 1)
                {
                    throw new System.IO.FileNotFoundException( "Loaded image size is zero.", fileName );
                }

                // Other pixel formats are converted to Gray8. One byte per pixel lets CopyPixels
                // use width as the stride.
                System.Windows.Media.Imaging.BitmapSource src =
                    bmpImg.Format == System.Windows.Media.PixelFormats.Gray8 ? (System.Windows.Media.Imaging.BitmapSource)bmpImg :
                                    new System.Windows.Media.Imaging.FormatConvertedBitmap( bmpImg, System.Windows.Media.PixelFormats.Gray8, null, 0.0 );
                if (orientation > 0)
                {
                    // 情報に従って画像を回転
                    src = ThumbnailCreator.AdjustOrientation( src, orientation );
                }

                var data = new GrayImageData( src.PixelWidth, src.PixelHeight );
                src.CopyPixels( data.gray, data.width, 0 );
                return data;
            }
        }

        /// <summary>
        /// Any error while reading the metadata, and any value not above zero, yield 0, which Load
        /// treats as no rotation.
        /// </summary>
        private static short GetOrientation( System.IO.FileStream fs )
        {
            try
            {
                var frame = System.Windows.Media.Imaging.BitmapFrame.Create( fs );
                var orientation = ThumbnailCreator.GetOrientation( frame );
                if (orientation > 0)
                {
                    return orientation;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public void SaveBinaryFile( string fileName )
        {
            using( var fs = new System.IO.FileStream( fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write ) )
            using (var writer = new System.IO.BinaryWriter( fs ))
            {
                byte[] head = System.Text.Encoding.ASCII.GetBytes( "CM" );
                // Sizes are cast to 16 bits and reversed from BitConverter's byte order. On a
                // little-endian machine that gives big-endian, which LoadBinaryFile reads back as
                // high*256+low, so width 1920 is stored as 0x07 0x80.
                byte[] width = BitConverter.GetBytes( (ushort)this.width);
                Array.Reverse( width );
                byte[] height = BitConverter.GetBytes( (ushort)this.height);
                Array.Reverse( height );
                byte[] reserved = BitConverter.GetBytes( (UInt32)0 );
 
                writer.Write( head );
                writer.Write( width );
                writer.Write( height );
                writer.Write( reserved );
                writer.Write( gray );
            }
        }

        /// <summary>
        /// Checks the marker, and that the stored size equals this instance's width and height,
        /// throwing FileFormatException otherwise. It then reads width*height pixel bytes into
        /// gray. Getting fewer bytes also throws, and any bytes past that count are ignored.
        /// </summary>
        public void LoadBinaryFile(string fileName)
        {
            using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (var reader = new System.IO.BinaryReader(fs))
            {
                // ヘッダ
                byte[] header = reader.ReadBytes( 10 );
                int w = header[2] * 256 + header[3];
                int h = header[4] * 256 + header[5];

                if ((header[0] != 'C') || (header[1] != 'M'))
                {
                    throw new System.IO.FileFormatException( "Custom filter bin file: Invalid header" );
                }
                if (w != width)
                {
                    throw new System.IO.FileFormatException( string.Format( "Custom filter bin file: Invalide width:{0}", w ) );
                }
                if (h != height)
                {
                    throw new System.IO.FileFormatException( string.Format( "Custom filter bin file: Invalid height:{0}", h ) );
                }

                int bitlen = width * height;
                int readlen = reader.Read( gray, 0, bitlen );
                if (readlen != bitlen)
                {
                    throw new System.IO.FileFormatException( string.Format( "Custom filter bin file: Invalid bits length:{0}", readlen ) );
                }
            }
        }

    }
}
