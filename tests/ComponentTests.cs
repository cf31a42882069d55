using System;
using System.Collections.Generic;

using TrackIt.Business.Purchasing;
using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class ComponentTests : PurchasingTestBase
    {
        private class RecordingObserver : AbstractPurchasingObserver
        {
            public readonly List<string> Calls = new List<string>();

            public override void PreGetNextPurchaseOrderNumber(DBSession session)
            {
                Calls.Add("Pre");
            }

            public override void PostGetNextPurchaseOrderNumber(DBSession session)
            {
                Calls.Add("Post");
            }
        }

        [Fact]
        public void StartedComponentCallsThroughTheChainWithTheObserverAround()
        {
            RecordingObserver observer = new RecordingObserver();
            Component.Observer = observer;

            int number = Component.GetNextPurchaseOrderNumber(Session);

            Assert.True(number > 0);
            Assert.Equal(new[] { "Pre", "Post" }, observer.Calls);
        }

        [Fact]
        public void DeletingOrdersWithoutTheRightIsRefused()
        {
            using (PurchasingLocal bobs = Start(Bob))
            {
                Assert.Throws<SecurityException>(() => bobs.DeletePurchaseOrders(new DBSession(Bob), new IdCollection { 1 }));
            }
        }
    }
}
