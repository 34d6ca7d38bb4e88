/*
 * Runs queued distribution calculations one at a time on a background thread and writes each
 * result back to the project on the UI dispatcher. CheckForPendingCalculations starts the first
 * Queued entry only when no worker exists, and marks it Calculating before the thread runs
 * Berechnung. Berechnung calls VerteilungsBerechnung.Do and hands progress, success, a null result
 * or an exception to the dispatcher. It then clears the worker field and calls the check again, so
 * the queue drains one entry after another. The mWorkerThread field is the only guard that keeps
 * calculations one at a time.
 */
namespace RALRAREX.Application.Calculations.Verteilung
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using RALRAREX.Application.Model.Project;
    using RALRAREX.Application.Model.Views;
    using RALRAREX.Application.UI;

    public class Scheduler
    {
        private readonly Project mProject;
        private readonly Dispatcher mDispatcher;

        /// <summary>
        /// This is non-null from just before a calculation starts until Berechnung has reported its
        /// outcome.
        /// </summary>
        private Thread mWorkerThread;

        public Scheduler(Project project, Dispatcher uiThreadDispatcher)
        {
            this.mProject = project;
            this.mDispatcher = uiThreadDispatcher;
        }

        public void CheckForPendingCalculations()
        {
            if (mWorkerThread != null)
            {
                /* Wenn der Thread existiert, dann haben wir
                 * eine laufende Berechnung, wir kehren dann einfach
                 * um, es wird andernorts wieder aufgerufen.
                 */
                return;
            }

            // Takes the first Queued entry in the project's list order.
            IVerteilung nextEntry = mProject.Verteilungen.Where(v => v.Status == VerteilungStatus.Queued).FirstOrDefault();
            if (nextEntry == null)
            {
                /* Keine weiteren Berechnungen queued */
                return;
            }

            // The status is set to Calculating before the thread starts, so the same entry is not
            // picked again while it runs; the thread is set first, so the check that the status
            // change runs again does not start a second one.
            mWorkerThread = new Thread(Berechnung);
            // Project changes go through the UI dispatcher. Invoke waits for it, so the status is
            // Calculating before the thread starts.
            if (mDispatcher.Thread != Thread.CurrentThread)
            {
                mDispatcher.Invoke(new Action<IVerteilung, double>(ReportProgress), nextEntry, 0.0);
            }
            else
            {
                ReportProgress(nextEntry, 0.0);
            }

            mWorkerThread.Start(nextEntry);
        }

        /// <summary>
        /// Each progress report also sets the status back to Calculating.
        /// </summary>
        private void ReportProgress(IVerteilung verteilung, double progress)
        {
            mProject.Modify.Verteilungen.SetStatus(verteilung, VerteilungStatus.Calculating, progress);
            mProject.Modify.Finish(false);
        }

        /// <summary>
        /// Stores the computed data with its row width and marks the entry Valid with progress
        /// reset to 0.
        /// </summary>
        private void ReportSuccess(IVerteilung verteilung, float[] daten, int datenWidth)
        {
            mProject.Modify.Verteilungen.SetBerechneteDaten(verteilung, daten, datenWidth);
            mProject.Modify.Verteilungen.SetStatus(verteilung, VerteilungStatus.Valid, 0.0);
            mProject.Modify.Finish(false);
        }

        /// <summary>
        /// A null result from Do counts as an abort: the data is cleared and the status becomes
        /// NoData.
        /// </summary>
        private void ReportAbort(IVerteilung verteilung)
        {
            mProject.Modify.Verteilungen.SetBerechneteDaten(verteilung, null, 0);
            mProject.Modify.Verteilungen.SetStatus(verteilung, VerteilungStatus.NoData, 0.0);
            mProject.Modify.Finish(false);
        }

        /// <summary>
        /// Clears the data like an abort, then shows the exception message and its full text to the
        /// user.
        /// </summary>
        private void ReportError(IVerteilung verteilung, Exception ex)
        {
            mProject.Modify.Verteilungen.SetBerechneteDaten(verteilung, null, 0);
            mProject.Modify.Verteilungen.SetStatus(verteilung, VerteilungStatus.NoData, 0.0);
            mProject.Modify.Finish(false);

            InfoBox.Show("Fehler", "Fehler bei Verteilungsberechnung", $"Verteilung {verteilung.Name} konnte nicht berechnet werden: {ex.Message}.", ex.ToString(), null, false);
        }

        /// <summary>
        /// Runs on the worker thread. Every report goes through Invoke, which blocks, so a progress
        /// callback holds the calculation until the UI thread has applied it.
        /// </summary>
        private void Berechnung(object verteilungObj)
        {
            IVerteilung verteilung = (IVerteilung)verteilungObj;
            try
            {
                int datenWidth;
                float[] result = VerteilungsBerechnung.Do(verteilung, mProject.Quellen, App.CURRENT_PROJECT.Bauteile, out datenWidth, (double progress) =>
                {
                    mDispatcher.Invoke(new Action<IVerteilung, double>(ReportProgress), verteilung, progress);
                });
                if (result == null)
                {
                    mDispatcher.Invoke(new Action<IVerteilung>(ReportAbort), verteilung);
                }
                else
                {
                    mDispatcher.Invoke(new Action<IVerteilung, float[], int>(ReportSuccess), verteilung, result, datenWidth);
                }
            }
            catch (Exception ex)
            {
                mDispatcher.Invoke(new Action<IVerteilung, Exception>(ReportError), verteilung, ex);
            }

            // The field must be cleared before the check is invoked; otherwise the check would
            // still see a worker, return early, and leave the rest of the queue waiting.
            mWorkerThread = null;
            mDispatcher.Invoke(new Action(CheckForPendingCalculations));
        }
    }
}
