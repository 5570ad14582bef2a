/*
 * Polls every loaded Cryptoki library on a background thread and turns each slot event into one of
 * three static events: a list refresh, a slot with a token added, or a slot without a token
 * removed. Start creates and runs the polling thread, and Abort stops it. OnInitSearchAndAddSlots
 * raises SlotAdded once for slots that already hold a token. Each polling pass holds the public
 * Lock object, so other code that locks on it never runs during a pass over
 * Pkcs11.CryptokiFileList.
 */
using System;
using Cryptware.NCryptoki;
using System.Threading;
using Converters;

namespace NorsaVex.Pkcs11
{
    public static class SlotEvents
    {
        /// <summary>
        /// Set by Start and read by the loop condition and by Abort; it stays null until Start
        /// runs.
        /// </summary>
        private static Thread SearchingSlotEventsThread;
        public delegate void SlotListRefreshDelegate(CryptokiFile cryptoki);
        //だれもイベントを補足したい場合はこのイベントにメソッドを追加する
        public static event SlotListRefreshDelegate SlotListRefresh;

        public delegate void SlotAddedDelegate(Slot slot, CryptokiFile cryptoki);
        public static event SlotAddedDelegate SlotAdded;

        public delegate void SlotRemovedDelegate(Slot slot);
        public static event SlotRemovedDelegate SlotRemoved;

        /// <summary>
        /// Created in the static constructor, so it exists before any pass or outside caller locks
        /// on it.
        /// </summary>
        public static object Lock { get; private set; }
        static SlotEvents()
        {
            Lock = new object();
        }
        public static void Start()
        {//SearchingSlotEventsを開始

            try
            {
                // Each call stores a new thread in this field, and every running loop checks the
                // state of whichever thread the field holds.
                NorsaVex.Pkcs11.SlotEvents.SearchingSlotEventsThread = new Thread(SearchingSlotEvents);
                NorsaVex.Pkcs11.SlotEvents.SearchingSlotEventsThread.Start();
            }
            catch (ThreadAbortException)
            {
                Tools.AddToLog(StringTable.ReadInternedString(4720));
            }
            catch (Exception ex)
            {
                Tools.AddToErrorLog(ex);
            }
        }
        private static void SearchingSlotEvents()
        {
            // The condition is checked only after a full pass, that is, after the two-second sleep
            // and the walk over all libraries have ended.
            while (NorsaVex.Pkcs11.SlotEvents.SearchingSlotEventsThread.ThreadState == ThreadState.Running)
            {
                try
                {
                    // The wait happens outside the lock, so other holders of Lock can take it
                    // between passes.
                    System.Threading.Thread.Sleep(2000);

                    lock (Lock)
                    {
                        if (Pkcs11.CryptokiFileList != null)
                        {
                            foreach (CryptokiFile cryptoki in Pkcs11.CryptokiFileList)
                            {
                                Slot slot;
                                try
                                {
                                    // A returned slot whose description equals the table string is
                                    // skipped and raises no event.
                                    slot = cryptoki.Cryptoki.WaitForSlotEvent(1);
                                    if ((slot != null)
                                        && slot.Info.Description == StringTable.ReadInternedString(4793))
                                    {
                                        continue;
                                    }
                                }
                                catch (CryptokiException ex)
                                {
                                    // Error code 8 skips this library for this pass. Code 84 is
                                    // handled like a null slot and raises SlotListRefresh. Any
                                    // other code is rethrown to the outer catch, which logs it and
                                    // ends the pass for the remaining libraries.
                                    if (ex.ErrorCode == 8) continue;
                                    else if (ex.ErrorCode == 84) slot = null;
                                    else throw;
                                }

                                // A null slot raises SlotListRefresh for the whole library.
                                // Otherwise IsTokenPresent chooses between SlotAdded and
                                // SlotRemoved.
                                if (slot == null)
                                {
                                    if (SlotListRefresh != null)
                                    {
                                        SlotListRefresh(cryptoki);
                                    }
                                }
                                else if (slot.IsTokenPresent)
                                {
                                    if (SlotAdded != null)
                                    {
                                        SlotAdded(slot, cryptoki);
                                    }
                                }
                                else
                                {
                                    if (SlotRemoved != null)
                                    {
                                        SlotRemoved(slot);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort leaves the loop instead of being logged.
                    break;
                }
                catch (Exception ex)
                {
                    Tools.AddToErrorLog(ex);
                }
            }

        }
        public static void Abort()
        {
            // Does nothing if Start was never called.
            if (SearchingSlotEventsThread != null)
            {
                SearchingSlotEventsThread.Abort();
            }
        }

        //アプリケーションの開始時に一回呼び出すとスロットイベントで補足できないスロットを手動で登録できる
        //スロットは状態 slot.IsTokenPresent==true であることが前提

        public static void OnInitSearchAndAddSlots()
        {


            if (Pkcs11.CryptokiFileList == null) return;

            foreach (CryptokiFile cryptoki in Pkcs11.CryptokiFileList)
            {
                //スロットの取得
                try
                {
                    // Only slots in ActiveSlots are examined, and a null entry or a slot without a
                    // token raises nothing.
                    foreach (Slot slot in cryptoki.Cryptoki.ActiveSlots)
                    {
                        if (slot != null)
                        {
                            if (slot.IsTokenPresent)
                            {
                                // SlotRemoved is raised here only when SlotAdded has no handlers.
                                if (SlotAdded != null)
                                {
                                    SlotAdded(slot, cryptoki);
                                }
                                else if (SlotRemoved != null)
                                {
                                    SlotRemoved(slot);
                                }
                            }
                        }
                    }
                }
                catch(Cryptware.NCryptoki.CryptokiException)
                {
                    // An exception from one library stops the walk over its remaining slots, and
                    // the loop then moves on to the next library.
                    continue;
                }
            }
        }


    }
}
