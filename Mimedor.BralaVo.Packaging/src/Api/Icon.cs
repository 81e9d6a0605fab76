/*
 * Turns an icon URL into an Icon by checking its scheme-like prefix.
 */
using System;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Packaging.Api
{
    public class Icon
    {
        public IconType? Type { get; set; }
        public string Source { get; set; }

        public static Icon FromIconUrl(string iconUrl)
        {
            if (iconUrl.StartsWith("client-embedded://", StringComparison.OrdinalIgnoreCase))
            {
                return new()
                {
                    Type = IconType.ClientEmbedded,
                    Source = iconUrl[("client-embedded://".Length)..]
                };
            }
            
            if (iconUrl.StartsWith("font-awesome://", StringComparison.OrdinalIgnoreCase))
            {
                return new()
                {
                    Type = IconType.FontAwesome,
                    Source = iconUrl[("font-awesome://".Length)..]
                };
            }
            
            if (iconUrl.StartsWith("character-box://", StringComparison.OrdinalIgnoreCase))
            {
                return new()
                {
                    Type = IconType.CharacterBox,
                    Source = iconUrl[("character-box://".Length)..]
                };
            }
            
            // Any other value, including an empty string, is treated as a plain URL and kept
            // whole.
            return new()
            {
                Type = IconType.Url,
                Source = iconUrl
            };
        }
    }
}
