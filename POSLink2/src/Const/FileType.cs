/*
 * File kinds; Empty, value 0, is the enum default.
 */
namespace POSLink2.Const
{
    public enum FileType
    {
        Empty,
        ResourcePackage,
        OfflineCardBin,
        Application,
        PortableLib
    }
}
