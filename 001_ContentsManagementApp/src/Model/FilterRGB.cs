/*
 * Holds a mutable red, green and blue triple. The default constructor gives white (255, 255, 255),
 * and the copy constructor copies the three values. The setters store any int without clamping to
 * 0–255.
 */
using ContentsManagementApp.ViewModel;
using Prism.Mvvm;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// RGB値を保持するクラス
    /// </summary>
    public class FilterRGB
    {
        public int Red
        {
            set;get;
        }

        public int Green
        {
            set;get;
        }

        public int Blue
        {
            set;get;
        }

        public FilterRGB()
        {
            this.Red = 255;
            this.Green = 255;
            this.Blue = 255;
        }

        public FilterRGB(int r,int g,int b) 
        {
            this.Red = r;
            this.Green = g;
            this.Blue = b;
        }

        public FilterRGB(FilterRGB _src)
        {
            this.Red = _src.Red;
            this.Green = _src.Green;
            this.Blue = _src.Blue;
        }
    }
}
