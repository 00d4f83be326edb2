namespace IFinalPDF
{
    // STATUS of a FINAL_PDF row; a new row is 0 (queued).
    public enum FinalStatus
    {
        Create = 1,
        MakeError = 2,
        FinalEnd = 3
    }
}
