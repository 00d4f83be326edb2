/*
 * Turns one FINAL_PDF job into a marked-up copy of its source PDF. The events fire in a fixed
 * order: StatusChanged with Create first, FinalMakeError only if something throws, and EndFinal
 * last on every path. Every MARKUP row whose FINAL_ID equals the job's ID is drawn over its page
 * of SOURCE_FILE as a red outlined box with a line of text. The result is written to RESULT_FILE.
 */
using IFinalPDF;
using iTextSharp.text;
using iTextSharp.text.pdf;
using KCOMDataModel.Common;
using KCOMDataModel.DataModel;
using System;
using System.IO;
using System.Linq;

namespace MarkupToPDF
{
    public class MakeFinalErrorArgs : EventArgs
    {
        public string Message;
    }

    public class StatusChangedEventArgs : EventArgs
    {
        public FinalStatus Status;
        public string Message;
    }

    public class EndFinalEventArgs : EventArgs
    {
        public FINAL_PDF FinalPDF;
        public string Error;
    }

    public class MarkupToPDF
    {
        public event EventHandler<MakeFinalErrorArgs> FinalMakeError;
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<EndFinalEventArgs> EndFinal;

        // Draws the job's markups onto SOURCE_FILE and writes RESULT_FILE; EndFinal comes last.
        public void MakeFinalPDF(FINAL_PDF finalPdf)
        {
            // Error stays null on success, so EndFinal handlers can tell success from failure by
            // this value.
            string error = null;
            try
            {
                StatusChanged?.Invoke(this, new StatusChangedEventArgs { Status = FinalStatus.Create });
                using (KCOMEntities dbContext = new KCOMEntities(ConnectStringBuilder.KCOMConnectionString().ToString()))
                {
                    PdfReader reader = new PdfReader(finalPdf.SOURCE_FILE);
                    using (FileStream output = new FileStream(finalPdf.RESULT_FILE, FileMode.Create))
                    {
                        // The stamper copies the source pages into output so drawing can happen on
                        // top of them. The file is only complete after stamper.Close.
                        PdfStamper stamper = new PdfStamper(reader, output);
                        BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
                        // If the job has no markups, RESULT_FILE is a plain copy of the source.
                        foreach (MARKUP markup in dbContext.MARKUP.Where(x => x.FINAL_ID == finalPdf.ID))
                        {
                            PdfContentByte content = stamper.GetOverContent(markup.PAGE);
                            content.SetColorStroke(BaseColor.Red);
                            // In PDF space the origin is at the bottom left, so (X, Y) is the
                            // box's lower-left corner.
                            content.Rectangle(markup.X, markup.Y, markup.WIDTH, markup.HEIGHT);
                            content.Stroke();
                            content.BeginText();
                            content.SetFontAndSize(font, 10);
                            // The baseline sits 10 points below the box's top edge. For example,
                            // Y=100 and HEIGHT=50 give a baseline at 140. A null TEXT draws
                            // nothing.
                            content.ShowTextAligned(Element.ALIGN_LEFT, markup.TEXT ?? "", markup.X, markup.Y + markup.HEIGHT - 10, 0);
                            content.EndText();
                        }
                        stamper.Close();
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                FinalMakeError?.Invoke(this, new MakeFinalErrorArgs { Message = ex.Message });
            }
            // This runs after the try/catch, so the job always gets a final notification with its
            // outcome.
            EndFinal?.Invoke(this, new EndFinalEventArgs { FinalPDF = finalPdf, Error = error });
        }
    }
}
