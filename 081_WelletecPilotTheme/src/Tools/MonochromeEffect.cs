/*
 * Applies a compiled pixel shader, loaded as a pack resource from the theme assembly, to any
 * element that uses this effect, with Input as the shader's sampler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Welletec.Pilot.Theme.Tools
{
    public class MonochromeEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
                RegisterPixelShaderSamplerProperty("Input", typeof(MonochromeEffect), 0);

        public MonochromeEffect()
        {
            PixelShader = new PixelShader
            {
                UriSource = new Uri("pack://application:,,,/Welletec.Pilot.Theme;component/Tools/Effects/MonochromeEffect.ps", UriKind.Absolute)
            };
            // Pushes Input's current value to the shader so that sampler register 0 is set up from
            // construction.
            UpdateShaderValue(InputProperty);
        }


        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
    }
}
