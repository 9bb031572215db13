/*
 * Runs the ElreRel HTTP calls against a GameServer made for each test, whose host the constructor
 * puts into GameConfig through InitParam; Dispose stops the server. Call runs each request with
 * Engine.Context as the synchronization context and steps engine frames until the task completes.
 * The tests check login and session reuse, archive update and fetch, ad result reporting, and
 * failed or unreachable calls.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElreRel;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 30: the ElreRel HTTP API against the stand-in game server, its host handed in by InitParam.</summary>
    public class ElreRelApiTests : TestBase
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test has its own server and request
        /// log.
        /// </summary>
        readonly GameServer server = new GameServer();

        public ElreRelApiTests()
        {
            GameConfig.Instance.Init(new InitParam { Host = server.Host, DebugHost = "http://debug.invalid", Chn = "test" });
        }

        public override void Dispose()
        {
            // The server is stopped before the base cleanup.
            server.Dispose();
            base.Dispose();
        }

        // Starts the call on the player loop's context, as the game would, and runs frames until the answer is in.
        static ResponseData Call(Func<Task<ResponseData>> call)
        {
            // The caller's context is saved and put back in finally, even when the assert throws.
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            try
            {
                var task = call();
                Assert.True(RunFor(() => task.IsCompleted), "no answer");
                // Result rethrows a faulted task's exception wrapped in an AggregateException.
                return task.Result;
            }
            finally { SynchronizationContext.SetSynchronizationContext(prev); }
        }

        // The server answers in real time: frames are run with a short sleep, for up to 10 s.
        static bool RunFor(Func<bool> done)
        {
            // The deadline is wall-clock, not engine time; done is checked once more at the end,
            // so a task that finished during the last frame still counts.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end) { Engine.Frame(); Thread.Sleep(2); }
            return done();
        }

        [Fact]
        public void GetLoginData_LogsIn_ThenChecksTheStoredSession()
        {
            // The first call logs in and stores a session of at least 16 characters, a DesrgbKey
            // made of its first 8 characters, a token and the game config values.
            var login = Call(() => InitSdk.Instance.GetLoginData());
            Assert.True(login.Success);
            string session = GameConfig.Instance.Session;
            Assert.True(session.Length >= 16);
            Assert.Equal(session.Substring(0, 8), GameConfig.Instance.DesrgbKey);
            Assert.False(string.IsNullOrEmpty(GameConfig.Instance.Token));
            Assert.NotNull(ClassifyConfManager.Instance.GameValue.Properties().FirstOrDefault());

            // A second call reuses the stored session: the server sees one login and one session
            // check, and the same session comes back with a positive ttl.
            var check = Call(() => InitSdk.Instance.GetLoginData());
            Assert.True(check.Success);
            Assert.True((int)check.Data["ttl"] > 0);
            Assert.Equal(session, GameConfig.Instance.Session);
            Assert.Equal(new[] { "/api/auth/client/login", "/api/auth/check_session/v2" }, server.Requests.Select(r => r.path));

            // Once the server expires sessions, the same call logs in again and gets a new
            // session.
            server.ExpireSessions();
            Assert.True(Call(() => InitSdk.Instance.GetLoginData()).Success);
            Assert.NotEqual(session, GameConfig.Instance.Session);
        }

        [Fact]
        public void EncryptedCalls_RoundTripThroughTheServer()
        {
            Assert.True(Call(() => InitSdk.Instance.GetLoginData()).Success);

            // Saving Money 42 at version 0 returns version 1, and the fetched archive holds 42
            // under ext.
            var update = Call(() => GameApi.Instance.UpdateArchiveInfo(new JObject { ["Money"] = 42 }, 0, false));
            Assert.True(update.Success);
            Assert.Equal(1, (int)update.Data["version"]);
            var archive = Call(() => GameApi.Instance.GetArchiveInfo());
            Assert.True(archive.Success);
            Assert.Equal(42, (int)archive.Data["ext"]["Money"]);

            // FinishFunc returns no task for Call to wrap, so the context is set here and RunFor
            // waits for the report request.
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            AdModule.Instance.FinishFunc("reward_loc", "video", "ad1", "tt_csj", 0);
            Assert.True(RunFor(() => server.Requests.Any(r => r.path == "/api/effect/report_result")));
            // The latest report carries the ad location and the login token.
            var report = server.Requests.Last(r => r.path == "/api/effect/report_result").body;
            Assert.Equal("reward_loc", (string)report["loc"]);
            Assert.Equal(GameConfig.Instance.Token, (string)report["token"]);
        }

        [Fact]
        public void ServerErrorAndNoResponse_ReachTheCallerAsFailedResponses()
        {
            Assert.True(Call(() => InitSdk.Instance.GetLoginData()).Success);

            // A token the server does not know gives a failed response with a nonzero code and no
            // data.
            GameConfig.Instance.Token = "stale-token";
            var refused = Call(() => GameApi.Instance.GetArchiveInfo());
            Assert.False(refused.Success);
            Assert.NotEqual(0, refused.Code);
            Assert.Null(refused.Data);

            // With the server stopped, login comes back as a failed response with no data rather
            // than throwing.
            server.Dispose();
            var unreachable = Call(() => InitSdk.Instance.GetLoginData());
            Assert.False(unreachable.Success);
            Assert.Null(unreachable.Data);
        }
    }
}
