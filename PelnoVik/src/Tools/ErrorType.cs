/*
 * Error categories, numbered from zero in declared order, so Unknown is zero.
 */
namespace PelnoVik.Tools
{
    public enum ErrorType
    {
        Unknown,
        Network,
        Database,
        AccessRights,
        PCSoap,
        ImageCompression,
        Debugging,
        Crash,
        Service
    }
}
