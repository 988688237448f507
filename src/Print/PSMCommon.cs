/*
 * Public value sets for PSM status, page orientation, paper size and upload resource type. Only
 * orientation has explicit values (3 and 4), and UploadResourceType is stored in one byte.
 */
namespace iPrint.Common.Print
{
    public enum PSMStatus
    {
        PSMStatus_Unknown,
        PSMStatus_NotRunning,
        PSMStatus_Running
    }

    public enum PrintPageOrientation
    {
        Portrait = 0x3,
        Landscape = 0x4
    }

    public enum PrintPaperSize
    {
        A3,
        A4,
        A5,
        B4,
        B5,
        LEGAL,
        LETTER,
        TABLOID
    }

    public enum UploadResourceType : byte
    {
        ResourceTypeUnknown = 0,
        ResourceTypeWinDriver,
        ResourceTypePPD,
        ResourceTypeMacDMG,
        ResourceTypeMacPKG
    }
}
