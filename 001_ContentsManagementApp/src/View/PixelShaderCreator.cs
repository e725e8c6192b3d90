/*
 * Builds PixelShader objects that load compiled shader files from the PS folder among this
 * assembly's resources. IsCPURendering is a shared static flag that the effect constructors read
 * to choose between two shader files.
 */
using System;
using System.Windows.Media.Effects;
using System.Reflection;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// ピクセルシェーダーを作成する
    /// </summary>
    public static class PixelShaderCreator
    {
        /// <summary>
        /// レンダリング先がCPUか
        /// </summary>
        public static bool IsCPURendering = false;

        /// <summary>
        /// 指定したリソース名から
        /// シェーダーを作成する
        /// </summary>
        public static PixelShader Create(string idResource)
        {
            var shader = new PixelShader();
            var assemblyName = typeof(PixelShaderCreator).Assembly.GetName().Name;
            shader.UriSource = new Uri("pack://application:,,,/"
             + assemblyName + ";component/" + "PS/" + idResource, UriKind.RelativeOrAbsolute);
            return shader;
        }
    }
}
