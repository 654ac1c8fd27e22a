/*
 * Base class for a DRM backend that reports two yes/no results, support and purchase, through
 * events. Callers subscribe to SuportStatusUpdated or PurchaseStatusUpdated first, then call
 * QuerySupport or QueryPurchaseStatus, which forward to the subclass's internal query. The
 * subclass sets Supported or Purchased and calls the matching Dispatch method to raise the event
 * with that value and itself. Querying before any subscription throws.
 */
using System;

namespace SelbeRio.Interface.DRM.Common
{
    public abstract class DRMBackend
    {
        public delegate void DRMBackendListener(bool response, DRMBackend target);
        /// <summary>
        /// Set on the first subscription to PurchaseStatusUpdated and never cleared, so removing
        /// every listener later still lets queries through.
        /// </summary>
        private bool HasPurchaseListener;
        
        private bool HasSupportListener;


        public event DRMBackendListener SuportStatusUpdated
        {
            add
            {
                HasSupportListener = true;
                InternalSuportStatusUpdated += value;
            }
            remove
            {
                InternalSuportStatusUpdated -= value;
            }
        }

        private event DRMBackendListener InternalSuportStatusUpdated;

        public event DRMBackendListener PurchaseStatusUpdated
        {
            add
            {
                HasPurchaseListener = true;
                InternalPurchaseStatusUpdated += value;
                }
            remove
            {
                InternalPurchaseStatusUpdated -= value;
            }
        }

        private event DRMBackendListener InternalPurchaseStatusUpdated;

        public virtual void QueryPurchaseStatus()
        {
            if (!HasPurchaseListener)
            {
                throw new System.Exception("Do not query purhcase status before adding a listener for it, result might come back before you can add it!");
            }
            InternalQueryPurchaseStatus();
        }

        public virtual void QuerySupport()
        {
            if (!HasSupportListener)
            {
                throw new System.Exception("Do not query support status before adding a listener for it, result might come back before you can add it!");
            }
            InternalQuerySupport();
        }

        protected virtual void DispatchSupport()
        {
            // Sends the current Supported value, so a subclass must set it before calling; with no
            // subscribers nothing is raised.
            InternalSuportStatusUpdated?.Invoke(Supported, this);
        }

        protected virtual void DispatchPurchased()
        {
            InternalPurchaseStatusUpdated?.Invoke(Purchased, this);
        }

        public abstract bool ShouldBeUsed { get; }
        public bool Supported { get; protected set; }

        public bool Purchased { get; protected set; }

        public abstract void Initialize(object param = null);

        protected abstract void InternalQueryPurchaseStatus();

        protected abstract void InternalQuerySupport();

        public abstract void CleanUp();
    }
}
