/*
 * Selects the dissolve shader variant: plain, colored border or textured border.
 */
namespace SpriteColorFX {
    public enum DissolveShaderType {
        Normal = 0,
        BorderColor = 1,
        BorderTexture = 2
    }
}
