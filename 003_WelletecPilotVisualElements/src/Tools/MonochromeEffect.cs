/*
 * Shader effect that draws its input through a compiled pixel shader loaded from a resource in
 * this library's assembly. Input is mapped to sampler register 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class MonochromeEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MonochromeEffect), 0);

        public MonochromeEffect()
        {
            var pixelShader = new PixelShader();
            // Relative pack path resolved against the named assembly, where the shader file must
            // be compiled in as a resource.
            pixelShader.UriSource = new Uri("/Welletec.Pilot.VisualElements;component/Tools/Effects/MonochromeEffect.ps", UriKind.Relative);
            PixelShader = pixelShader;
            // Pushes the current Input value to the shader once at construction, so the sampler is
            // set even if Input is never assigned.
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }
    }
}
