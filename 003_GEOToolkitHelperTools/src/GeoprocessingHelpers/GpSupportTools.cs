/*
 * Wraps an ArcGIS workspace edit session for record-by-record geoprocessing. Callers run
 * GpEditStartEditing once, then call GpEditRestartEditing (or GpCalcRestartCount when nothing is
 * edited) for each record, and finish with GpEditStopEditing. GpEditInfo carries the counters,
 * flags and message target from one call to the next. The two static timestamps are shared by
 * every call in the process and give the logged durations.
 */
using System;

using ESRI.ArcGIS.Geodatabase;

namespace GEOToolkitHelperTools.GeoprocessingHelpers
{

    public static class GpSupportTools
    {
        /// <summary>
        /// Set only by GpEditStartEditing and read only by GpEditStopEditing for the whole-run
        /// duration.
        /// </summary>
        static DateTime startTime;
        /// <summary>
        /// Reset at each checkpoint, so each logged duration covers only the records since the
        /// previous one.
        /// </summary>
        static DateTime lastTime;

        /// <summary>
        /// Starts an edit session of the workspace of the FeatureClass if no edit session is open already.
        /// </summary>
        /// <param name="workspaceEdit">The workspace to edit.</param>
        /// <param name="sourceFeatureClass">The feature class to be edited.</param>
        /// <param name="gpEditInfo">Edit state and message target.</param>
        public static void GpEditStartEditing(ref IWorkspaceEdit workspaceEdit, ref IFeatureClass sourceFeatureClass, ref GpEditInfo gpEditInfo)
        {
            // Records whether a session was already open. GpEditStopEditing then leaves that
            // session to its owner and closes only the edit operation.
            gpEditInfo.IsEdited = workspaceEdit.IsBeingEdited();
            IDatasetEditInfo myLocalDsEditInfo;

            // Undo capability is taken from the feature dataset when the class belongs to one,
            // otherwise from the class itself.
            if (sourceFeatureClass.FeatureDataset != null)
            {
                myLocalDsEditInfo = (IDatasetEditInfo)sourceFeatureClass.FeatureDataset;
            }
            else
            {
                myLocalDsEditInfo = (IDatasetEditInfo)sourceFeatureClass;
            }


            if (gpEditInfo.IsEdited)
            {
                gpEditInfo.Message.AddMessage("Edit sesion already open");
                workspaceEdit.StartEditOperation();
                gpEditInfo.StartedEditOp = true;
            }
            else
            {
                // Local database and file system workspaces start editing with true without
                // consulting CanUndo.
                if (((IWorkspace)workspaceEdit).Type == esriWorkspaceType.esriLocalDatabaseWorkspace ||
                    ((IWorkspace)workspaceEdit).Type == esriWorkspaceType.esriFileSystemWorkspace)
                {
                    workspaceEdit.StartEditing(true);
                    gpEditInfo.Message.AddMessage("Open Edit session (without Undo)!");
                    workspaceEdit.StartEditOperation();
                    gpEditInfo.StartedEditOp = true;
                }
                else
                {
                    // For any other workspace type, the undo argument follows the dataset's
                    // CanUndo.
                    if (myLocalDsEditInfo.CanUndo)
                    {
                        workspaceEdit.StartEditing(true);
                        gpEditInfo.Message.AddMessage("Open edit session (with Undo)!");
                        workspaceEdit.StartEditOperation();
                        gpEditInfo.StartedEditOp = true;
                    }
                    else
                    {
                        workspaceEdit.StartEditing(false);
                        gpEditInfo.Message.AddMessage("Open edit session (without Undo)!");
                        workspaceEdit.StartEditOperation();
                        gpEditInfo.StartedEditOp = true;
                    }
                }
            }
            // Both timers start here. If GpEditRestartEditing or GpEditStopEditing runs without
            // this call, durations are measured from DateTime's default value.
            startTime = DateTime.Now;
            lastTime = DateTime.Now;
        }

        /// <summary>
        /// Close and Restart the EditOperation to save processes so far
        /// </summary>
        /// <param name="wsEdit">The workspace being edited.</param>
        /// <param name="gpEditInfo">Edit state and counters.</param>
        /// <param name="recSaved">Number of saved records; -1 uses the processed count.</param>
        public static void GpEditRestartEditing(ref IWorkspaceEdit wsEdit, ref GpEditInfo gpEditInfo, int recSaved = -1)
        {
            // The default is read before the increment below. With RecCountProcesed at 99,
            // recSaved becomes 99, the count becomes 100, and the message reads "processed 100;
            // saved 99".
            if (recSaved == -1)
            {
                recSaved = gpEditInfo.RecCountProcesed;
            }

            gpEditInfo.RecCountProcesed++;
            gpEditInfo.RecCountOp++;
            gpEditInfo.RecCountRecycle++;
            // With RecStep 500, every 500th call commits by stopping the edit operation and at
            // once starting a new one. With RecStep 0, this happens on every call, since
            // RecCountOp is at least 1 here.
            if (gpEditInfo.RecCountOp >= gpEditInfo.RecStep)
            {
                wsEdit.StopEditOperation();
                gpEditInfo.StartedEditOp = false;
                var myLocalDuration = DateTime.Now - lastTime;
                gpEditInfo.Message.AddMessage("\t\t... processed " + gpEditInfo.RecCountProcesed.ToString()
                        + " records; saved " + recSaved.ToString() + " records ... \t duration " + myLocalDuration.ToString("c"));
                lastTime = DateTime.Now;
                gpEditInfo.RecCountOp = 0;
                wsEdit.StartEditOperation();
                gpEditInfo.StartedEditOp = true;
            }

            // A RecycleStep of 0 falls back to RecStep, so collection then runs at the same
            // cadence as commits.
            if (gpEditInfo.RecycleStep == 0)
            {
                gpEditInfo.RecycleStep = gpEditInfo.RecStep;
            }
            if (gpEditInfo.RecCountRecycle >= gpEditInfo.RecycleStep)
            {
                // The second Collect reclaims objects whose finalizers ran during
                // WaitForPendingFinalizers.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                gpEditInfo.RecCountRecycle = 0;
            }

        }   // End GpEditRestartEditing

        /// <summary>
        /// Counts and logs exactly like GpEditRestartEditing but leaves the edit operation alone.
        /// It increments RecCountRecycle yet never collects or resets it.
        /// </summary>
        public static void GpCalcRestartCount(ref GpEditInfo gpEditInfo)
        {
            gpEditInfo.RecCountProcesed++;
            gpEditInfo.RecCountOp++;
            gpEditInfo.RecCountRecycle++;
            if (gpEditInfo.RecCountOp >= gpEditInfo.RecStep)
            {
                var myLocalDuration = DateTime.Now - lastTime;
                gpEditInfo.Message.AddMessage("\t\t... processed " + gpEditInfo.RecCountProcesed.ToString()
                        + " records; \t duration " + myLocalDuration.ToString("c"));
                lastTime = DateTime.Now;
                gpEditInfo.RecCountOp = 0;
            }
        }   // End GpCalcRestartCount

        /// <summary>
        /// End an edit session (if no other edit session is open )
        /// </summary>
        /// <param name="wsEdit">The workspace being edited.</param>
        /// <param name="gpEditInfo">Edit state and message target.</param>
        /// <param name="recSaved">Number of saved records; -1 uses the processed count.</param>
        public static void GpEditStopEditing(ref IWorkspaceEdit wsEdit, ref GpEditInfo gpEditInfo, 
            int recSaved = -1)
        {
            if (recSaved == -1)
            {
                recSaved = gpEditInfo.RecCountProcesed;
            }

            // The first message covers records since the last checkpoint; the second covers the
            // whole run since GpEditStartEditing.
            var myLocalDuration = DateTime.Now - lastTime;
            gpEditInfo.Message.AddMessage("\t\t... processed " + gpEditInfo.RecCountProcesed.ToString()
                            + " records; saved " + recSaved.ToString() + " records ... \t duration " + myLocalDuration.ToString("c"));

            // Stop batch timer
            myLocalDuration = DateTime.Now - startTime;
            gpEditInfo.Message.AddMessage("\t\tComplete duration " + myLocalDuration.ToString("c"));


            // Close uncompleted processings
            if (gpEditInfo.StartedEditOp)
            {
                // A failed stop is only logged as a warning. StartedEditOp stays true and
                // execution goes on to close the session.
                try
                {
                    wsEdit.StopEditOperation();
                    gpEditInfo.StartedEditOp = false;
                }
                catch (Exception e)
                {
                    gpEditInfo.Message.AddWarning("Unable to close edit operation, because: " + e);
                }
            }


            //Stopping edit session
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // A session that was open before GpEditStartEditing is left open here.
            if (gpEditInfo.IsEdited)
            {
                return;
            }
            try
            {
                // Passing true saves the edits as the session closes.
                wsEdit.StopEditing(true);
                gpEditInfo.Message.AddMessage("Close edit session!");
            }
            catch (Exception)
            {
                // For a versioned workspace, a failed save is retried once after reconciling
                // against the version's own VersionName; a second failure propagates. Other
                // workspaces rethrow the original exception.
                if (wsEdit is IVersionEdit4)
                {
                    var myVersionEdit4 = (IVersionEdit4)wsEdit;
                    var myVersion2 = (IVersion2)wsEdit;
                    myVersionEdit4.Reconcile4(myVersion2.VersionName, false, false, true, true);
                    wsEdit.StopEditing(true);
                    gpEditInfo.Message.AddMessage("Closing edit session in a second attempt!");
                }
                else
                {
                    throw;
                }
            }

        }   // End GpEditStopEditing

    } // End Class

} // End Namespace
