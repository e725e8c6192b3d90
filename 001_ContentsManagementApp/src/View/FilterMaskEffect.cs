/*
 * Applies a pixel shader to one sampled brush and passes it a filter color and a lightness value
 * as shader constants. The constructor chooses the shader file from the static
 * PixelShaderCreator.IsCPURendering flag. That flag therefore has to be set before an instance is
 * created, and changing it later leaves existing instances on the shader they loaded. After
 * loading the shader, the constructor pushes the current values of all three properties, so the
 * defaults reach the shader even if no property is ever assigned.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// マスクのエフェクト
    /// </summary>
    public class FilterMaskEffect : ShaderEffect
    {
        /// <summary>
        /// 表示する画像
        /// </summary>
        public Brush Input0
        {
            get { return (Brush)GetValue(Input0Property); }
            set { SetValue(Input0Property, value); }
        }

        /// <summary>
        /// 適用する色
        /// </summary>
        public Color FilterColor
        {
            get { return (Color)GetValue(FilterColorProperty); }
            set { SetValue(FilterColorProperty, value); }
        }
        /// <summary>
        /// 明度（この値を使って、色を乗算する
        /// </summary>
        public double Lightness
        {
            get { return (double)GetValue(LightnessProperty); }
            set { SetValue(LightnessProperty, value); }
        }

        #region DependencyProperty

        public static readonly DependencyProperty Input0Property =
            RegisterPixelShaderSamplerProperty("Input0", typeof(FilterMaskEffect), 0);
        /// <summary>
        /// Maps FilterColor to shader constant register c0 with a default of white, and every
        /// change sends the new value to the shader.
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty =
            DependencyProperty.Register("FilterColor", typeof(Color), typeof(FilterMaskEffect),
            new UIPropertyMetadata(System.Windows.Media.Colors.White, PixelShaderConstantCallback(0)));
        /// <summary>
        /// Maps Lightness to register c1 with a default of 1.
        /// </summary>
        public static readonly DependencyProperty LightnessProperty =
            DependencyProperty.Register("Lightness", typeof(double), typeof(FilterMaskEffect),
            new UIPropertyMetadata((double)1, PixelShaderConstantCallback(1)));

        #endregion

        public FilterMaskEffect()
        {
            if (PixelShaderCreator.IsCPURendering)
            {
                // CPUの場合は、Shader Modelが使えないので、別ファイルを参照させる
                PixelShader = PixelShaderCreator.Create("FilterMask_PS2.ps");
            }
            else
            {
                PixelShader = PixelShaderCreator.Create("FilterMask.ps");
            }
            UpdateShaderValue(Input0Property);
            UpdateShaderValue(FilterColorProperty);
            UpdateShaderValue(LightnessProperty);
        }
    }
}
