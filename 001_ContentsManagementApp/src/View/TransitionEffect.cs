/*
 * Blends up to three brushes through a pixel shader, driven by Pattern and Rate. Those two are not
 * shader constants: a change to either one calls UpdateValues with the other's current value.
 * UpdateValues turns them into Alpha1, Alpha2, Wipe2, WipeG and FlipY, which go to shader constant
 * registers c0 to c4. Setting Rate to 0 resets the start values for the current pattern, and
 * larger rates move a wipe edge or cross-fade the alphas. The constructor picks the shader file by
 * PixelShaderCreator.IsCPURendering and pushes every sampler and constant value once.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace ContentsManagementApp.View
{
    /// <summary>
    /// トランジションエフェクト
    /// </summary>
    public class TransitionEffect : ShaderEffect
    {
        // ワイプパターン
        private const int WipeEastingMirror = 2;   // イージング付きワイプ ミラーリング
        /// <summary>
        /// Pattern values not named by these constants, such as the default 0, take the default
        /// branches of UpdateValues.
        /// </summary>
        private const int WipeLinearly = 3;     // 線形ワイプ
        private const int WipeLinearlyMirror = 4;  // 線形ワイプ ミラーリング
        private const int CrossWipe = 5;

        /// <summary>
        /// Width of the soft band between WipeG and Wipe2. Wipe rates are scaled by 1 plus this
        /// width so that the band's trailing edge ends exactly at 1.
        /// </summary>
        private const double WipeGradationLength = 1.0 / 512;   // ワイプの境目となるグラデーションの部分の長さ
        private const double CrossWipeGradationLength = 1.0 / 3;   // 重ね撮りの境目となるグラデーションの部分の長さ

        /// <summary>
        /// 画像１
        /// </summary>
        public Brush Input0
        {
            get { return (Brush)GetValue(Input0Property); }
            set { SetValue(Input0Property, value); }
        }

        /// <summary>
        /// 画像２
        /// </summary>
        public Brush Input1
        {
            get { return (Brush)GetValue(Input1Property); }
            set { SetValue(Input1Property, value); }
        }

        /// <summary>
        /// 画像３
        /// </summary>
        public Brush Input2
        {
            get { return (Brush)GetValue(Input2Property); }
            set { SetValue(Input2Property, value); }
        }

        /// <summary>
        /// トランジションパターン
        /// </summary>
        public int Pattern
        {
            get { return (int)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        /// <summary>
        /// 割合
        /// 0(Input1)〜1(Input2)の間で線形補完する
        /// </summary>
        public double Rate
        {
            get { return (double)GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        /// <summary>
        /// 不透明度1
        /// </summary>
        public double Alpha1
        {
            get { return (double)GetValue(Alpha1Property); }
            set { SetValue(Alpha1Property, value); }
        }

        /// <summary>
        /// 不透明度2
        /// </summary>
        public double Alpha2
        {
            get { return (double)GetValue(Alpha2Property); }
            set { SetValue(Alpha2Property, value); }
        }


        /// <summary>
        /// ワイプ2のパラメータ
        /// </summary>
        public double Wipe2
        {
            get { return (double)GetValue(Wipe2Property); }
            set { SetValue(Wipe2Property, value); }
        }

        /// <summary>
        /// ワイプのパラメータ
        /// </summary>
        public double WipeG
        {
            get { return (double)GetValue(WipeGProperty); }
            set { SetValue(WipeGProperty, value); }
        }

        /// <summary>
        /// 上下反転パラメータ
        /// </summary>
        public double FlipY
        {
            get { return (double)GetValue(FlipYProperty); }
            set { SetValue(FlipYProperty, value); }
        }



        #region DependencyProperty

        public static readonly DependencyProperty Input0Property =
            RegisterPixelShaderSamplerProperty("Input0", typeof(TransitionEffect), 0);
        public static readonly DependencyProperty Input1Property =
            RegisterPixelShaderSamplerProperty("Input1", typeof(TransitionEffect), 1);
        public static readonly DependencyProperty Input2Property =
            RegisterPixelShaderSamplerProperty("Input2", typeof(TransitionEffect), 2);
        /// <summary>
        /// Default is 0, and the callback fires only on an actual change, so the default alone
        /// never runs UpdateValues.
        /// </summary>
        public static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register("Pattern", typeof(int), typeof(TransitionEffect),
            new UIPropertyMetadata(0, (o, e) =>
            {
                (o as TransitionEffect)?.OnPatternChanged((int)e.NewValue);
            }));
        /// <summary>
        /// The default of -1 makes a first assignment of 0 count as a change, so that assignment
        /// runs the rate-0 reset branch.
        /// </summary>
        public static readonly DependencyProperty RateProperty =
           DependencyProperty.Register("Rate", typeof(double), typeof(TransitionEffect),
           new UIPropertyMetadata((double)-1, (o, e) =>
           {
               (o as TransitionEffect)?.OnRateChanged((double)e.NewValue);
           }));
        /// <summary>
        /// Alpha1 through FlipY map to constant registers c0 to c4 in declaration order, and each
        /// change is sent to the shader.
        /// </summary>
        public static readonly DependencyProperty Alpha1Property =
            DependencyProperty.Register("Alpha1", typeof(double), typeof(TransitionEffect),
            new UIPropertyMetadata((double)1, PixelShaderConstantCallback(0)));
        public static readonly DependencyProperty Alpha2Property =
            DependencyProperty.Register("Alpha2", typeof(double), typeof(TransitionEffect),
            new UIPropertyMetadata((double)0, PixelShaderConstantCallback(1)));
        public static readonly DependencyProperty Wipe2Property =
            DependencyProperty.Register("Wipe2", typeof(double), typeof(TransitionEffect),
            new UIPropertyMetadata((double)-1, PixelShaderConstantCallback(2)));
        public static readonly DependencyProperty WipeGProperty =
            DependencyProperty.Register("WipeG", typeof(double), typeof(TransitionEffect),
            new UIPropertyMetadata((double)0, PixelShaderConstantCallback(3)));
        /// <summary>
        /// FlipY is only assigned in the rate-0 branch, so it keeps this default of 2 until Rate is
        /// set to 0.
        /// </summary>
        public static readonly DependencyProperty FlipYProperty =
            DependencyProperty.Register("FlipY", typeof(double), typeof(TransitionEffect),
            new UIPropertyMetadata((double)2, PixelShaderConstantCallback(4)));

        #endregion

        /// <summary>
        /// ワイプ無効
        /// </summary>
        private void SetWipeOff()
        {
            // Only WipeG changes here; Wipe2 and FlipY keep their previous values.
            WipeG = -1;
        }

        /// <summary>
        /// トランジションパターン変更検知
        /// </summary>
        /// <param name="newValue"></param>
        private void OnPatternChanged(int newValue)
        {
            // Changing Pattern reapplies the current Rate; while Rate is still -1, the values come
            // from the non-zero branches.
            UpdateValues(newValue, Rate);
        }

        /// <summary>
        /// 割合変更検知
        /// </summary>
        /// <param name="newValue"></param>
        private void OnRateChanged(double newValue)
        {
            UpdateValues(Pattern, newValue);
        }

        /// <summary>
        /// 値を更新する
        /// </summary>
        private void UpdateValues(int _pattern, double _rate)
        {
            // レートの初期化の場合は、予め決められた値をセットして終了
            if (_rate == 0)
            {
                // Rate 0 is an exact comparison, and it restores full Alpha1 and zero Alpha2 for
                // every pattern before the wipe start is set.
                Alpha1 = 1;
                Alpha2 = 0;
                switch (_pattern)
                {
                    // The edge starts at 0 with its trailing edge one band width below, so nothing
                    // is wiped yet.
                    case WipeLinearly:
                        WipeG = 0;
                        FlipY = 0.0;
                        Wipe2 = -WipeGradationLength;
                        break;
                    // Same start as the linear wipe but with FlipY 1; this branch is the only
                    // place the two patterns differ.
                    case WipeEastingMirror:
                        WipeG = 0;
                        FlipY = 1.0;
                        Wipe2 = -WipeGradationLength;
                        break;
                    // The mirror pattern only cross-fades the alphas, so the wipe is switched off.
                    case WipeLinearlyMirror:
                        SetWipeOff();
                        break;

                    // The cross wipe starts with FlipY 0.5 and a wider band of 1/3 trailing below
                    // 0.
                    case CrossWipe:
                        WipeG = 0;
                        FlipY = 0.5;
                        Wipe2 = -CrossWipeGradationLength;
                        break;

                    default:
                        SetWipeOff();
                        break;
                }
                // Returning here keeps the rate-0 case out of the switch below.
                return;
            }

            // Only the upper end is clamped; negative rates pass unchanged into the switch.
            if (_rate >= 1)
            {
                // レートの値が1以上ならば、 レートの値を1に補正する
                _rate = 1;
            }
            switch (_pattern)
            {
                case WipeLinearly:
                // Both wipe patterns share this position formula, so any difference between them
                // comes from the FlipY set at rate 0.
                case WipeEastingMirror:
                    {
                        // ワイプ
                        var wipeLate = _rate * (1 + WipeGradationLength);
                        // Example: rate 0.5 gives WipeG about 0.50098 and Wipe2 about 0.49902,
                        // while rate 1 gives WipeG 1 + 1/512 and Wipe2 1.
                        WipeG = wipeLate;
                        Wipe2 = wipeLate - WipeGradationLength;
                    }
                    break;
                // WipeG keeps its earlier value (-1 after a rate-0 reset) while Alpha1 falls and
                // Alpha2 rises linearly; at rate 0.3 they are 0.7 and 0.3.
                case WipeLinearlyMirror:
                    {
                        // ミラーワイプ
                        Alpha1 = 1 - (_rate);
                        Alpha2 = (_rate);
                    }
                    break;
                case CrossWipe:
                    {
                        // 重ね撮りワイプ
                        var wipeLate = _rate * (1 + CrossWipeGradationLength);
                        // Example: rate 0.75 gives WipeG 0.75 × 4/3 = 1 and Wipe2 2/3, while rate
                        // 1 gives 4/3 and 1.
                        WipeG = wipeLate;
                        Wipe2 = wipeLate - CrossWipeGradationLength;
                    }
                    break;

                // Two-stage fade: Alpha1 falls from 1 to 0 over the first half, then Alpha2 rises
                // from 0 to 1. Rate 0.25 gives 0.5 and 0, rate 0.75 gives 0 and 0.5, and at
                // exactly 0.5 both are 0.
                default:
                    {
                        // しきい値未満
                        if (_rate < 0.5)
                        {
                            Alpha1 = 1 - (_rate * 2);
                            Alpha2 = 0;
                        }
                        // しきい値が0.5以上
                        else
                        {
                            Alpha1 = 0;
                            Alpha2 = (_rate * 2) - 1;
                        }
                    }
                    break;
            }
        }

        public TransitionEffect()
        {
            // The static flag is read only at construction, so it must be set before effects are
            // created.
            if (PixelShaderCreator.IsCPURendering)
            {
                // CPUの場合は、Shader Modelが使えないので、別ファイルを参照させる
                PixelShader = PixelShaderCreator.Create("Transition_PS2.ps");
            }
            else
            {
                PixelShader = PixelShaderCreator.Create("Transition.ps");
            }
            // Pushes the initial values, defaults included, so the shader has every sampler and
            // constant before any property changes. Pattern and Rate are not sent because they map
            // to no register.
            UpdateShaderValue(Input0Property);
            UpdateShaderValue(Input1Property);
            UpdateShaderValue(Input2Property);
            UpdateShaderValue(Alpha1Property);
            UpdateShaderValue(Alpha2Property);
            UpdateShaderValue(Wipe2Property);
            UpdateShaderValue(WipeGProperty);
            UpdateShaderValue(FlipYProperty);
        }
    }
}
