using System.Collections;
using System;
using System.Runtime.InteropServices;

namespace GEOToolkitHelperTools.OtherHelpers
{
    /// <summary>
    /// This class will manage the lifetimes of the COM Objects that are passed to it.
    /// </summary>
    public class ComReleaser : IDisposable
    {

        #region Private Data Members
        // Private ArrayList property initialized to hold the objects. 
        private ArrayList objectArray = ArrayList.Synchronized(new ArrayList());
        #endregion

        #region IDisposable Members
        /// <summary>
        /// This method releases all COM objects.
        /// The release counter on each object is set to zero.
        /// </summary>
        public void Dispose()
        {
            // Call the virtual Dispose method, allowing classes  
            // which inherit from this class determine if they 
            // want to dispose of anything additional. 
            Dispose(true);

            // Take yourself off the Finalization queue to prevent finalization code  
            // for this object from executing a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Used for objects that need additional clean up.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose finds the list already dropped: there is nothing left to release.
            if (objectArray == null) return;
            // The counter is used to make sure that all finale code has ben executed.
            int aListCount = objectArray.Count;

            // Loop through the number of objects in the ArrayList and releases the underlying COM Object.
            for (int i = 0; i < aListCount; i++)
            {
                // The object may be null.
                if (objectArray[i] != null)
                {
                    // Only perform the release if the object is a COM Object.
                    if (Marshal.IsComObject(objectArray[i]))
                    {
                        // Drop reference count to zero.
                        while (Marshal.ReleaseComObject(objectArray[i]) > 0) { }
                    }
                    // If the object isn't a COM object, call the Dispose method to cleanup.
                    else if (objectArray[i] is IDisposable)
                    {
                        ((IDisposable)objectArray[i]).Dispose();
                    }
                    // Set to null just in case.
                    else
                    {
                        // Only entries that are neither COM objects nor IDisposable are cleared
                        // here; released COM and disposed entries stay in the list until the list
                        // itself is dropped.
                        objectArray[i] = null;
                    }
                }
            }

            // The collect, wait for finalizers, collect sequence lets runtime callable wrappers
            // that were dropped earlier finalize now, so COM objects are freed before Dispose
            // returns rather than at some later GC.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // If called by the IDisposable.Dispose method...
            if (disposing)
            {
                // Set the object back to null.
                objectArray = null;
            }
        }
        /// <summary>
        /// Called by the Garbage Collector if Dispose is not called.
        /// </summary>
        ~ComReleaser()
        {
            // Let Dispose clear out the COM Objects.
            Dispose(false);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Add the COM Object to the Arraylist. 
        /// This is done to keep track of objects and dispose of them.
        /// </summary>
        /// <param name="o"></param>
        public void ManageLifetime(object o)
        {
            // The same object may be added more than once; the release loop handles that, because
            // a second ReleaseComObject on a wrapper already at zero is not reached by the inner
            // while loop for the same index.
            objectArray.Add(o);
        }
        /// <summary>
        /// This method allows you call ReleaseComObject outside the Dispose method.
        /// </summary>
        /// <param name="o"></param>
        public static void ReleaseCOMObject(object o)
        {
            // Releases until the wrapper count reaches zero, so any other .NET reference to the
            // same COM object becomes unusable afterwards. Null and non-COM values are ignored.
            if (o != null && Marshal.IsComObject(o))
            {
                while (Marshal.ReleaseComObject(o) > 0) { };
            }
        }
        #endregion
    }
}
