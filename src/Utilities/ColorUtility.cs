/*
 * Converts colors between WPF Color values, strings and packed 32-bit ints laid out as alpha, red,
 * green, blue from the high byte to the low one. String parsing goes through System.Drawing
 * converters, and the parsed channels are copied one by one into a WPF Color. The int forms are
 * built and read with shifts and byte masks. FromStringToInt and GetColorWithFullyOpacity chain
 * these conversions, and the palette is built from hex strings through FromString.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace CloudConnector.Utilities
{
    public static class ColorUtility
    {

        /// <summary>
        /// When considerAlphaComponent is false the top byte is ignored and alpha is forced to 255.
        /// For example, 0x00FF8000 gives opaque (255, 255, 128, 0) rather than a fully transparent
        /// color.
        /// </summary>
        public static Color FromInt(int colorAsInt, bool considerAlphaComponent)
        {
            if (considerAlphaComponent)
            {
                // Right shift on a negative int sign-extends, so the & 0xFF mask is what keeps
                // each channel to one byte.
                return Color.FromArgb((byte)((colorAsInt >> 24) & 0xFF), (byte)((colorAsInt >> 16) & 0xFF), (byte)((colorAsInt >> 8) & 0xFF), (byte)(colorAsInt & 0xFF));
            }
            else
            {
                return Color.FromArgb(255, (byte)((colorAsInt >> 16) & 0xFF), (byte)((colorAsInt >> 8) & 0xFF), (byte)(colorAsInt & 0xFF));
            }
        }

        /// <summary>
        /// The alpha comes from the argument, and whatever sits in the top byte of colorAsInt is
        /// discarded.
        /// </summary>
        public static Color FromInt(int colorAsInt, byte alphaComponent)
        {
            return Color.FromArgb(alphaComponent, (byte)((colorAsInt >> 16) & 0xFF), (byte)((colorAsInt >> 8) & 0xFF), (byte)(colorAsInt & 0xFF));
        }

        /// <summary>
        /// Strings starting with '#' go through ColorConverter, and all others go through
        /// ColorTranslator.FromHtml. A null string throws at StartsWith.
        /// </summary>
        public static Color FromString(string colorString)
        {
            if (colorString.StartsWith("#"))
            {
                var drawingColor = (System.Drawing.Color)new System.Drawing.ColorConverter().ConvertFromString(colorString);
                return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
            }
            else
            {
                System.Drawing.Color color =  System.Drawing.ColorTranslator.FromHtml(colorString);
                return Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        public static int ToInt(Color color, bool considerAlphaComponent)
        {
            int colorAsInt = 0;
            // Packs RGB into the low three bytes, so R=0x12, G=0x34, B=0x56 gives 0x00123456
            // before alpha is added.
            colorAsInt = colorAsInt | color.B | (color.G <<8) | (color.R << 16);
            // Any alpha of 128 or more sets the sign bit, so opaque colors come out negative;
            // opaque white is 0xFFFFFFFF, which is -1.
            colorAsInt = colorAsInt | (considerAlphaComponent ? (color.A << 24): (255 << 24)) ;
            return colorAsInt;
        }

        public static int FromStringToInt(string colorString, bool considerAlphaComponent)
        {
            return ToInt(FromString(colorString), considerAlphaComponent);
        }

        public static string FromIntToString(int colorAsInt, bool considerAlphaComponent = true)
        {
            var mediaColor = FromInt(colorAsInt, considerAlphaComponent);
            return new System.Drawing.ColorConverter().ConvertToString(mediaColor);
        }

        public static bool IsWhiteOrTransparent(System.Windows.Media.Color color)
        {
            // Equality with White needs all four channels at 255, while any color with alpha 0
            // counts whatever its RGB.
            return color == System.Windows.Media.Colors.White || color.A == 0;
        }

        public static bool IsTransparent(System.Windows.Media.Color color)
        {
            return color.A == 0;
        }

        public static System.Windows.Media.Color GetColorWithFullyOpacity(System.Windows.Media.Color color)
        {
            // Packs with the real alpha, then unpacks while ignoring the top byte, so RGB is kept
            // and alpha becomes 255.
            return ColorUtility.FromInt(ColorUtility.ToInt(color, true), false);
        }

        /// <summary>
        /// Compares A, R, G and B
        /// </summary>
        public static bool AreArgbEqual(System.Windows.Media.Color color1, System.Windows.Media.Color color2)
        {
            return color1.A == color2.A
                && color1.R == color2.R
                && color1.G == color2.G
                && color1.B == color2.B;
        }

        /// <summary>
        /// Builds a new list of twelve colors on each call. The six-digit hex strings carry no
        /// alpha, so each entry comes out opaque.
        /// </summary>
        public static List<System.Windows.Media.Color> GetQuataRenYColorPalette()
        {
            //http://www.w3schools.com/colors/colors_picker.asp
            var colors = new List<System.Windows.Media.Color>()
            {
              ColorUtility.FromString("#ef8f97"), 
              ColorUtility.FromString("#e2af7d"), 
              ColorUtility.FromString("#e2e27f"), 
              ColorUtility.FromString("#baf28b"), 
              ColorUtility.FromString("#8fef94"), 
              ColorUtility.FromString("#7fe2cf"), 
              ColorUtility.FromString("#8bd0f2"), 
              ColorUtility.FromString("#8888f2"), 
              ColorUtility.FromString("#ce8dff"), 
              ColorUtility.FromString("#e98dff"),
              ColorUtility.FromString("#ebebeb"),
              ColorUtility.FromString("#FFFFFF"),
            };

            return colors;
        }

        public static int GetWhiteColor()
        {
            // Opaque white packed with alpha is 0xFFFFFFFF, which is -1 as an int.
            return ColorUtility.ToInt(System.Windows.Media.Colors.White, true);
        }
   }
}
