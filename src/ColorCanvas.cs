/*
 * A 60 by 60 white canvas around a 50 by 50 swatch offset 5 from the top-left, leaving a 5-pixel
 * white frame on every side.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolriRen
{
    using Colors = System.Windows.Media.Colors;
    public class ColorCanvas : Canvas
    {
        private const int H_THIS = 60;    // Colorの縦寸法
        private const int W_THIS = 60;   // Colorの横寸法

        private Canvas _subcvs;
        private Color _subcolor;
        private readonly Color COLOR_BACK = Colors.White;

        public ColorCanvas(Color vcolor)
        {
            this.Width = W_THIS; this.Height = H_THIS;
            this.Background = new SolidColorBrush(COLOR_BACK);
            _subcolor = vcolor;
            _subcvs = new Canvas();
            _subcvs.Width = 50; _subcvs.Height = 50;
            _subcvs.Background = new SolidColorBrush(_subcolor);
            _subcvs.Margin = new Thickness(5.0, 5, 0.0, 0.0);
            this.Children.Add(_subcvs);
        }

        /// <summary>
        /// Exposes the color fixed at construction; nothing here changes it afterwards.
        /// </summary>
        public Color SubColor { get { return _subcolor; } }

    }
}
