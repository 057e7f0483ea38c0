/*
 * Holds the background-worker handlers that save or export the owner window's document.
 * SaveContext.SaveImage runs on the worker, writes the package built by the owner when the file
 * type matches one kind, and records the type, a success flag and the path in a dictionary that
 * SaveContext.SaveCompleted reads back to update the owner's folder and saved state, start
 * follow-up work and report failure. RenderJobState.RenderImage either saves large documents of
 * one type through SaveJpegPages or renders, encodes and writes a single bitmap, filling the same
 * dictionary keys plus Overwrite. Owner state touched includes currentFolder, document.IsSaved and
 * lastError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        private sealed partial class SaveContext
        {
            internal void SaveImage(object sender, DoWorkEventArgs e)
            {
                GeometryHelper.Checkpoint();
                // The type name from GetDocumentTypeName decides every branch in both handlers,
                // and it is stored so the completion handler branches on the same value.
                string ext = Owner.GetDocumentTypeName(FilePath);
                Dictionary<string, object> subTaskInfo = SingletonHolder113.CallStatic();
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20719), ext);
                // The success flag starts from packed data and is only reassigned inside the
                // branch for the type matched by entry 11973.
                bool wasSaveSuccessful = PackedData.ReadInt(21680) != 0;
                if (SelfHolder113.Call(ext, StringTable.GetString(11973)))
                {
                    try
                    {
                        byte[] packageBytes = Owner.BuildPackage();
                        // The package bytes are built in full before Holder059 receives them with
                        // the target path.
                        Holder059.CallStatic(FilePath, packageBytes);
                        wasSaveSuccessful = PackedData.ReadInt(21684) != 0;
                    }
                    catch (Exception)
                    {
                        // Any exception from building or writing is caught here, so the worker
                        // always reaches the dictionary handoff below.
                        wasSaveSuccessful = PackedData.ReadInt(21688) != 0;
                    }
                }
                // Keys 20719, 20736 and 20774 hold the type, the flag and the path; SaveCompleted
                // reads the first two back by the same entries.
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20736), (object)wasSaveSuccessful);
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20774), FilePath);
                // The dictionary handed over with e is what SaveCompleted later recovers from its
                // completion arguments and casts back.
                InstanceHolder86.Call(e, subTaskInfo);
            }

            internal void SaveCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                GeometryHelper.Checkpoint();
                // The cast and the two lookups assume the dictionary was filled by SaveImage; a
                // missing key or wrong type would throw here on the completion side.
                Dictionary<string, object> subTaskInfo = (Dictionary<string, object>)SelfHolder044.Call(e);
                string ext = (string)Holder034.Call(subTaskInfo, StringTable.GetString(20719));
                bool wasSaveSuccessful = (bool)Holder034.Call(subTaskInfo, StringTable.GetString(20736));
                if (SelfHolder113.Call(ext, StringTable.GetString(11973)))
                {
                    if (wasSaveSuccessful)
                    {
                        // On success currentFolder receives the full FilePath, not just its
                        // directory.
                        Owner.currentFolder = FilePath;
                        Owner.document.IsSaved = PackedData.ReadInt(21692) != 0;
                    }
                    else
                    {
                        Owner.document.IsSaved = PackedData.ReadInt(21696) != 0;
                    }
                }
                // Follow-up background work with entry 30461 starts only for a successful save of
                // the 11973 type; other successful types start nothing here.
                if (wasSaveSuccessful)
                {
                    if (SelfHolder113.Call(ext, StringTable.GetString(11973)))
                    {
                        Owner.StartBackgroundWork(StringTable.GetString(30461));
                    }
                }
                else
                {
                    // Any failed save calls StartBackgroundWork with null, and only the 11973 type
                    // also gets Holder101 called with two strings plus a button set and icon read
                    // from packed data.
                    Owner.StartBackgroundWork(null);
                    if (SelfHolder113.Call(ext, StringTable.GetString(11973)))
                    {
                        Holder101.CallStatic(StringTable.GetString(30472), StringTable.GetString(30656), (MessageBoxButton)PackedData.ReadInt(21700), (MessageBoxImage)PackedData.ReadInt(21704));
                    }
                }
                // ShowCustomMessage runs on every path, success or failure.
                Owner.ShowCustomMessage();
                GeometryHelper.Checkpoint();
            }
        }

        /// <summary>
        /// Carries the inputs for one render job: FilePath may be rewritten during the job, Scale
        /// feeds both SaveJpegPages and EncodeBitmap, Worker is passed to the owner's render calls,
        /// and Overwrite is only copied into the result dictionary.
        /// </summary>
        private sealed class RenderJobState
        {
            public string FilePath;

            public bool Overwrite;

            public double Scale;

            public BackgroundWorker Worker;

            public MainWindow3 Owner;

            public RenderJobState()
            {
            }

            internal void RenderImage(object sender, DoWorkEventArgs e)
            {
                GeometryHelper.Checkpoint();
                // The derived path is only consulted for the 10509 type: when it is not null, does
                // not match entry 12111 and Holder047 yields more than a packed threshold for it,
                // FilePath is rebuilt with entry 12111.
                string correctCaseFilepath = InstanceHolder107.Call(SingletonHolder0812.CallStatic(FilePath));
                string ext = Owner.GetDocumentTypeName(FilePath);
                if (SelfHolder113.Call(ext, StringTable.GetString(10509)))
                {
                    if (!SelfHolder113.Call(correctCaseFilepath, StringTable.GetString(12111)))
                    {
                        if (correctCaseFilepath != null)
                        {
                            if (Holder047.Call(correctCaseFilepath) > PackedData.ReadInt(21708))
                            {
                                FilePath = SharedHolder25.CallStatic(FilePath, StringTable.GetString(12111));
                            }
                        }
                    }
                }
                Dictionary<string, object> subTaskInfo = SingletonHolder113.CallStatic();
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20719), ext);
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20759), (object)Overwrite);
                // The flag starts from packed data and each outcome below sets it again, including
                // the failure path.
                bool wasSaveSuccessful = PackedData.ReadInt(21712) != 0;
                try
                {
                    // Documents whose Width times Height exceeds a packed limit and whose type
                    // matches entry 10509 go through SaveJpegPages; all others are rendered to one
                    // RenderTargetBitmap.
                    if (Owner.document.Width * Owner.document.Height > PackedData.ReadInt(21716) && SelfHolder113.Call(ext, StringTable.GetString(10509)))
                    {
                        wasSaveSuccessful = Owner.SaveJpegPages(Owner.document.Width, Owner.document.Height, Owner.document.Resolution, FilePath, Scale, Worker);
                    }
                    else
                    {
                        RenderTargetBitmap rtb = Owner.RenderSinglePage(Owner.document.Width, Owner.document.Height, Worker);
                        SelfHolder089.Call(rtb);
                        // The encoder is chosen from the type name and scaled by Scale before any
                        // file is opened, so a failure here leaves the target untouched.
                        BitmapEncoder encoder = Owner.EncodeBitmap(rtb, Scale, ext, PackedData.ReadInt(21720) != 0);
                        // The file mode comes from packed data, and the finally block hands the
                        // stream to SingletonHolder094 whether or not encoding throws.
                        FileStream fileStream = SingletonHolder108.CallStatic(FilePath, (FileMode)PackedData.ReadInt(21724));
                        try
                        {
                            SingletonHolder063.Call(encoder, fileStream);
                        }
                        finally
                        {
                            if (fileStream != null)
                            {
                                SingletonHolder094.Call(fileStream);
                            }
                        }
                        wasSaveSuccessful = PackedData.ReadInt(21728) != 0;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in rendering, encoding or writing lands on Owner.lastError
                    // instead of escaping the worker, so the result dictionary is still filled.
                    Owner.lastError = InstanceHolder84.Call(ex);
                    wasSaveSuccessful = PackedData.ReadInt(21732) != 0;
                }
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20736), (object)wasSaveSuccessful);
                // The stored path is FilePath after any rewrite above, so the completion side sees
                // the name actually used.
                SelfHolder103.Call(subTaskInfo, StringTable.GetString(20774), FilePath);
                InstanceHolder86.Call(e, subTaskInfo);
            }
        }
    }
}
