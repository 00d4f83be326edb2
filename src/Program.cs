/*
 * Console entry point that takes a final ID and a remote address, loads the matching FINAL_PDF row
 * and passes it to MarkupToPDF to build the final PDF. Handlers subscribed before the run write
 * status changes and messages back to that row, each through its own new database context, and
 * stamp end status and time on success. StatusChange reads the static finalPdf field, so that
 * field must be set before any status event is raised. The finally block forces garbage collection
 * and calls Application.Exit whether or not the run succeeded.
 */
using IFinalPDF;
using KCOMDataModel.Common;
using KCOMDataModel.DataModel;
using log4net;
using log4net.Config;
using MarkupToPDF;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Application = System.Windows.Forms.Application;

[assembly: XmlConfigurator]

namespace FinalProcess
{
    internal class Program
    {
        /// <summary>
        /// Set by the EndFinal handler, whether or not the run reported an error.
        /// </summary>
        public static bool IsEndFinal;
        protected static ILog logger;
        public static FINAL_PDF finalPdf;

        public static string RemoteAddress;

        static void Main(string[] args)
        {

            try
            {
                logger = LogManager.GetLogger(typeof(Program));

                // Needs exactly two arguments; any other count skips the work and goes straight to
                // cleanup and exit.
                if (args.Length == 2)
                {
                    string finalID = args[0];
                    RemoteAddress = args[1];
                    logger.Info("FinalProcess Final ID :" + args[0]);

                    MarkupToPDF.MarkupToPDF markupToPDF = new MarkupToPDF.MarkupToPDF();
                    markupToPDF.FinalMakeError += _markuptoPDF_FinalMakeError;
                    markupToPDF.StatusChanged += _markuptoPDF_StatusChange;
                    markupToPDF.EndFinal += _markuptoPDF_EndFinal;

                    using (KCOMEntities dbContext = new KCOMEntities(ConnectStringBuilder.KCOMConnectionString().ToString()))
                    {
                        var pdfStatus = dbContext.FINAL_PDF.Where(x => x.ID == finalID);
                        // If no row matches, finalPdf stays null and MakeFinalPDF is not called.
                        if (pdfStatus.Count() > 0)
                        {
                            finalPdf = pdfStatus.First();
                        }

                    }
                    if (finalPdf != null)
                    {
                        markupToPDF.MakeFinalPDF(finalPdf);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("FinalProcess Final ID :" + args[0], ex);
            }
            finally
            {
                // The second collect reclaims objects whose finalizers ran during
                // WaitForPendingFinalizers.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Application.Exit();
            }
        }

        private static void _markuptoPDF_EndFinal(object sender, EndFinalEventArgs e)
        {
            using (KCOMEntities dbContext = new KCOMEntities(ConnectStringBuilder.KCOMConnectionString().ToString()))
            {
                var pdfStatus = dbContext.FINAL_PDF.Where(x => x.ID == e.FinalPDF.ID);
                if (pdfStatus.Count() > 0)
                {
                    // On error the row is not touched here, so it keeps whatever status
                    // StatusChange last wrote.
                    if (e.Error == null)
                    {
                        pdfStatus.First().STATUS = (int)IFinalPDF.FinalStatus.FinalEnd;
                        pdfStatus.First().END_DATETIME = DateTime.Now;
                        dbContext.SaveChanges();
                    }
                }
            }
            IsEndFinal = true;
        }

        public static void StatusChange(FinalStatus status, string ex)
        {
            using (KCOMEntities dbContext = new KCOMEntities(ConnectStringBuilder.KCOMConnectionString().ToString()))
            {
                var pdfStatus = dbContext.FINAL_PDF.Where(x => x.ID == finalPdf.ID);
                if (pdfStatus.Count() > 0)
                {
                    FINAL_PDF dbPdfStatus = pdfStatus.First();
                    dbPdfStatus.STATUS = (int)status;
                    // Messages are appended after a space, keeping earlier ones; a blank message
                    // changes only STATUS.
                    if (!string.IsNullOrWhiteSpace(ex))
                    {
                        int length = dbPdfStatus.EXCEPTION == null ? 0 : dbPdfStatus.EXCEPTION.Length;
                        // Skips the append when the combined length would overflow; e.g. existing
                        // 10 and new 5 gives 10 < int.MaxValue - 5, so it appends.
                        if (length < int.MaxValue - ex.Length)
                        {
                            dbPdfStatus.EXCEPTION += " " + ex;
                        }
                    }
                    dbContext.SaveChanges();
                }
            }
        }

        private static void _markuptoPDF_StatusChange(object sender, StatusChangedEventArgs e)
        {
            StatusChange(e.Status, e.Message);
        }

        /// <summary>
        /// Records the failure as MakeError and appends its message to EXCEPTION.
        /// </summary>
        private static void _markuptoPDF_FinalMakeError(object sender, MakeFinalErrorArgs e)
        {
            StatusChange(FinalStatus.MakeError, e.Message);
        }
    }
}
