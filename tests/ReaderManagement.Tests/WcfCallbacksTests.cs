/*
 * Checks that WcfCallbacks, built with a SynchronizationContext, hands each
 * ILowLevelServiceCallback notification to that context instead of raising its event at once. It
 * also checks that each event carries the control unit name and, where given, the changed names
 * and new values.
 */
using ReaderManagement.LowLevelService;
using Xunit;

namespace ReaderManagement.Tests
{
    public class WcfCallbacksTests
    {
        /// <summary>Holds posted callbacks until Run, so a test sees what went through it.</summary>
        private sealed class QueueContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> posted = new();

            /// <summary>
            /// Only Post is overridden, so posted callbacks wait in the queue, while Send keeps the
            /// base behaviour of running at once.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            public void Run()
            {
                // Runs in first-in, first-out order until the queue is empty, including anything a
                // callback posts during Run.
                while (posted.Count > 0)
                {
                    var (d, state) = posted.Dequeue();
                    d(state);
                }
            }
        }

        [Fact]
        public void EachNotificationIsRaisedThroughTheContextWithUnitAndValues()
        {
            var context = new QueueContext();
            var callbacks = new WcfCallbacks(context);
            var seen = new List<string>();
            callbacks.createNotice += a => seen.Add("create " + a.sControlUnit + " " + (a.changes == null));
            callbacks.destroyNotice += a => seen.Add("destroy " + a.sControlUnit);
            callbacks.changeNotice += a => seen.Add("change " + a.sControlUnit + " " + string.Join(",", a.changes) + "=" + string.Join(",", a.newValues));
            callbacks.asyncGetReply += a => seen.Add("reply " + a.sControlUnit + " " + string.Join(",", a.changes) + "=" + string.Join(",", a.newValues));

            ILowLevelServiceCallback service = callbacks;
            service.OnCreateNotice("RR12");
            // The third array does not appear in what changeNotice shows; the handler expects the
            // fourth array as newValues.
            service.OnChangeNotice("TAG1", new[] { "uid", "rssi" }, new[] { "", "3" }, new[] { "E004", "5" });
            service.OnAsyncGetReply("M_FPOPENCONNECTOR", new[] { "version" }, new[] { "2.1" }, 0, 1, null);
            service.OnDestroyNotice("TAG1");
            Assert.Empty(seen);

            context.Run();
            Assert.Equal(new[]
            {
                "create RR12 True",
                "change TAG1 uid,rssi=E004,5",
                "reply M_FPOPENCONNECTOR version=2.1",
                "destroy TAG1",
            }, seen);
        }
    }
}
