/*
 * Declares two display themes, Light and Dark; Light is the default value, 0.
 */
namespace SmartManager.Enums
{
    public enum Theme
    {
        Light,Dark
    }
}
