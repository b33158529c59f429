/*
 * Lists memory areas as int values numbered consecutively from zero to six.
 */
namespace TyrantSDK.Fins
{
    public enum FinsMemoryArea : int
    {
        CIO = 0,
        WR = 1,
        HR = 2,
        AR = 3,
        DM = 4,
        EM0 = 5,
        TaskFlag = 6,
    }
}
