using System;
using System.Linq;
using Lanletec.Core.Common;
using Xunit;

namespace Lanletec.Core.Tests
{
    public class BusinessHoursTests
    {
        [Fact]
        public void NonBusinessHoursAreWeekendsAndLocalTimesOutsideEightToSix()
        {
            // 2 March 2026 is a Monday, 7 and 8 March a Saturday and a Sunday.
            Func<int, int, int, DateTime> local = (day, hour, minute) => new DateTime(2026, 3, day, hour, minute, 0, DateTimeKind.Local);
            Assert.Equal(new[] { true, false, false, true, true, true },
                new[] { local(2, 7, 59), local(2, 8, 0), local(2, 17, 59), local(2, 18, 0), local(7, 12, 0), local(8, 12, 0) }
                    .Select(x => x.IsNonBuisenessHours()));
            // The events' times are UTC, and UTC ones without a kind too: they are judged in local time.
            Assert.False(local(2, 12, 0).ToUniversalTime().IsNonBuisenessHours());
            Assert.True(DateTime.SpecifyKind(local(2, 20, 0).ToUniversalTime(), DateTimeKind.Unspecified).IsNonBuisenessHours());
        }
    }
}
