/*
 * Five ordered levels numbered 0 through 4, with Practice lowest and Lunatic highest.
 */
namespace DorsaNia
{
    public enum AILevel
    {
        Practice = 0,
        Easy,
        Normal,
        Hard,
        Lunatic,
    }
}
