using System.Collections.Concurrent;
using System.Threading;
using evritra.mivenor.service.framework.smartdevice;
using Xunit;

namespace Tests
{
    public class MessageHandlerTests
    {
        private class Handler : IMessageHandler
        {
            public readonly BlockingCollection<string> Got = new BlockingCollection<string>();

            public Handler(string id) { HandlerID = id; }

            public string HandlerID { get; }

            public void Do(string tag, object content) { Got.Add(tag + "=" + content); }
        }

        [Fact]
        public void NotifyReachesRegisteredHandlersOnly()
        {
            var registry = new MessageHandlerHelper();
            var a = new Handler("a");
            var replaced = new Handler("b");
            var b = new Handler("b");
            registry.Add(a);
            registry.Add(replaced);
            registry.Add(b);
            registry.Notity(MessageTag.PROGRESS, 50);
            Assert.True(a.Got.TryTake(out var gotA, 5000));
            Assert.True(b.Got.TryTake(out var gotB, 5000));
            Assert.Equal("progress=50", gotA);
            Assert.Equal("progress=50", gotB);

            registry.Remove(a);
            registry.Notity(MessageTag.FINISH, "ok");
            Assert.True(b.Got.TryTake(out gotB, 5000));
            Assert.Equal("finish=ok", gotB);
            Thread.Sleep(200);
            Assert.Empty(a.Got);
            Assert.Empty(replaced.Got);
        }
    }
}
