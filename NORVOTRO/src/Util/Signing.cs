namespace NORVOTRO.Util
{
    using System;
    using NORVOTRO.Model;
    using NORVOTRO.Model.Const;
    using BEHESigService;
    using MSC.VC.Common.VueCentric;
    public static class Signing
    {
        /// <summary>
        /// COM reference to the signature service.  This has session lifetime.
        /// </summary>
        private static readonly ESigService ESig = (ESigService)Context.Session.FindServiceByProgID("BEHESigService.ESigService");

        private static bool initialized;
        private const int NOT_FOUND = -1;

        /// <summary>
        /// Add an item to the queue for eventual signing
        /// </summary>
        /// <param name="item">The item to queue for signing</param>
        public static void Enqueue(ISignable item, int groupCode)
        {
            // Items that cannot be signed are ignored without registering groups.
            if (!item.CanSign()) return;

            Initialize();

            // Duplicates are skipped: if the UID already sits in any of the item's groups it is
            // not added again, even under a different groupCode.
            if (findGroupForQueuedItem(item) == NOT_FOUND)
                ESig.Add(groupCode, item.SignatureUID, item.SignatureText, item.SignatureGroupName, TxSignState.Add);
        }

        /// <summary>
        /// Remove multiple items from the sign queue array
        /// </summary>
        /// <param name="items">The items to remove</param>
        public static void Remove(params ISignable[] items)
        {
            foreach (var i in items) Remove(i);
        }

        public static void Remove(ISignable item)
        {
            Initialize();

            var previousGroup = findGroupForQueuedItem(item);
            if (previousGroup == NOT_FOUND) return;

            Remove(item.SignatureUID, previousGroup);
        }
        public static void Remove(string signatureUID, int groupCode)
        {
            Initialize();
            ESig.Remove(groupCode, signatureUID);
        }

        public static bool Sign(ISignable item)
        {
            Initialize();

            // The group is found again from the service rather than stored, so an item removed
            // elsewhere returns false here.
            int groupCode = findGroupForQueuedItem(item);
            if (groupCode == NOT_FOUND) return false;

            var signed = ESig.ReviewItems(groupCode , item.SignatureUID);
            if (!signed)
            {
                // A review that ends unsigned drops the item from the queue, so it must be
                // enqueued again to be signed later.
                ESig.Remove(groupCode, item.SignatureUID);
            }
            return signed;
        }
        private static int findGroupForQueuedItem(ISignable item)
        {
            foreach (var id in item.SignatureGroups)
            {
                if (ESig.Exist(id, item.SignatureUID))
                {
                    return id;
                }
            }
            return NOT_FOUND;
        }

        /// <summary>
        /// Show a dialog box with the signature queue contents and
        /// provide an opportunity for the user to sign them.
        /// </summary>
        /// <returns>True, if user signs the queued items, otherwise false</returns>
        public static bool Review()
        {
            return ESig.Review(false);
        }

        public static void Initialize()
        {
            // Not thread-safe; callers are expected to use it from one thread so groups are
            // registered once per session.
            if (initialized) return;

            if (ESig == null)
            {
                throw new InvalidOperationException("Error: BEHESigService.dll may be missing");
            }            
            
            // The prefixes keep their trailing space as passed to the service; changing them
            // changes the registered group names.
            RegisterGroup("ProblemList ", SigGroups.ProblemList);
            RegisterGroup("POV ", SigGroups.POV);
            RegisterGroup("CVG ", SigGroups.CVG);
            RegisterGroup("PROBLEM ", SigGroups.PRB);

            initialized = true;
        }
        public static void RegisterGroup(string groupPrefix,params int[] codes)
        {
            ESig.RegisterGroup(groupPrefix);
            foreach (var c in codes)
                ESig.RegisterType(c, groupPrefix);
        }
    }
}
