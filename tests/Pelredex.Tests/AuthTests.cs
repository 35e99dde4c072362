/*
 * Starts one engine per test class with the auth services and the auth test app. Before that, it
 * points the app at a local OAuth2 provider through environment variables. It then waits until the
 * app traces that its jobs are done. Each test only reads the trace line the app wrote for one job
 * and compares its space-separated fields. The restart test stops the shared engine and starts a
 * second one on the same main directory, so the second engine begins from what the first left
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OAuth2Provider;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// The engine with DBService.dll, protobuf-net.dll and Authentification.dll in Library and the
    /// auth test app in the sandbox "demo", and the stand-in OAuth2 provider in this process: the
    /// app signs its users in through ServiceAuthAPI, ClientAuthAPI and AdminClientAuthAPI.
    /// </summary>
    public sealed class AuthRun : IDisposable
    {
        /// <summary>
        /// Three user and password pairs that the provider accepts; the sign-in tests look for
        /// tokens issued to these users.
        /// </summary>
        internal Provider Provider { get; } = new Provider(0, new Dictionary<string, string> { { "eve", "pe" }, { "vic", "pv" }, { "fay", "pf" } });

        internal EngineRun Run { get; }

        public AuthRun()
        {
            // Set before EngineRun is created, so they are in place when the engine and app start;
            // the VKontakte and Facebook addresses are the provider's Url with a suffix, which is
            // why their tokens later show up under /vk/ and /fb/.
            Environment.SetEnvironmentVariable("PELREDEX_TEST_PROVIDER", Provider.Url);
            Environment.SetEnvironmentVariable("PELREDEX_VK_URL", Provider.Url + "vk");
            Environment.SetEnvironmentVariable("PELREDEX_VK_CLIENT_ID", "vkapp");
            Environment.SetEnvironmentVariable("PELREDEX_FB_URL", Provider.Url + "fb");
            Environment.SetEnvironmentVariable("PELREDEX_FB_CLIENT_ID", "fbapp");
            Run = new EngineRun("demo", new[] { "Pelredex.AuthTestApp.dll" }, new[] { "DBService.dll", "protobuf-net.dll", "Authentification.dll" });
            // Waits for the app's final trace with a limit of 120, so every job has been traced
            // before any test reads its result.
            Run.WaitFor("Auth done", 120);
        }

        public void Dispose()
        {
            Run.Dispose();
            Provider.Dispose();
        }
    }

    public class AuthTests : IClassFixture<AuthRun>
    {
        private readonly AuthRun _fixture;

        public AuthTests(AuthRun fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// What the app traced for a job.
        /// </summary>
        private string Result(string job) => _fixture.Run.Traced(": Auth " + job + ": ");

        [Fact]
        public void RegistrationGivesNewUserIds()
        {
            Assert.Equal("1 2", Result("register"));
        }

        [Fact]
        public void ASecondRegistrationOfOneNameIsRefused()
        {
            Assert.Equal("-1 AlreadyRegistered", Result("register again"));
        }

        [Fact]
        public void LogInWithNameAndPasswordGivesAToken()
        {
            Assert.Equal("True True 64", Result("login"));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            Assert.Equal("False True", Result("wrong password"));
        }

        [Fact]
        public void IsLoggedByTokenNameAndId()
        {
            Assert.Equal("True True True", Result("is logged"));
        }

        [Fact]
        public void UserIdRequestGivesTheRegisteredId()
        {
            Assert.Equal("True", Result("user id"));
        }

        [Fact]
        public void SetPasswordThenOnlyTheNewOneLogsIn()
        {
            Assert.Equal("True", Result("set password"));
            Assert.Equal("False True", Result("new password"));
        }

        [Fact]
        public void ForcePasswordAndIsForced()
        {
            Assert.Equal("True True True", Result("force password"));
        }

        [Fact]
        public void LogOutEndsTheLogin()
        {
            Assert.Equal("True False False", Result("logout"));
        }

        [Fact]
        public void ATokenAfterItsClientLoggedOutIsRefused()
        {
            Assert.Equal("False NotLoggedIn False", Result("token after logout"));
        }

        [Fact]
        public void AVerifiedTokenLogsIn()
        {
            Assert.Equal("True True", Result("verify token"));
        }

        [Fact]
        public void UnRegistrationRemovesTheUser()
        {
            Assert.Equal("True True -1", Result("unregister"));
        }

        [Fact]
        public void OtherSubscriptionsReceiveTheEvents()
        {
            Assert.Equal("LogIn 1, ChangePassword, Force, LogOut 1, LogIn 2, Delete", Result("events"));
        }

        [Fact]
        public void AStoredTokenIsTakenAfterTheEngineRestarts()
        {
            // Fields 0, 1 and 3 must be True, and field 2 is kept to compare with what the
            // restarted engine traces.
            string[] first = Result("mira").Split(' ');
            Assert.Equal("True True True", first[0] + " " + first[1] + " " + first[3]);
            // The second run reuses the first run's main directory and passes null for the apps,
            // so it starts from what the first run left in that directory.
            _fixture.Run.Stop();
            using (var second = new EngineRun("demo", null, mainDir: _fixture.Run.MainDir))
            {
                second.WaitFor("Auth done", 120);
                // Field 2 of the first run must reappear unchanged in the restart trace, tying the
                // value read after the restart to the one stored before it.
                Assert.Equal("True NoError " + first[2] + " True True", second.Traced(": Auth restart: "));
            }
        }

        [Fact]
        public void AnOAuth2ProviderIsRegisteredAndFoundByName()
        {
            Assert.Equal("OAuth2 OAuth2#DeveloperName#stand", Result("oauth2 register"));
            Assert.Equal("True True", Result("oauth2 scan"));
        }

        [Fact]
        public void SignInThroughOAuth2GivesTheProvidersToken()
        {
            string[] result = Result("oauth2 sign-in").Split(' ');
            Assert.Equal("True", result[0]);
            // result[1] is the token the app received; it must match an entry the provider logged
            // for the access-token path and the first user.
            Assert.Contains("/oauth/access_token eve " + result[1], _fixture.Provider.Issued);
            Assert.Equal("60", result[2]);
            Assert.Equal("False True", Result("oauth2 wrong password"));
        }

        [Fact]
        public void SignInThroughVKontakteAndFacebookAtTheirSetAddresses()
        {
            Assert.Equal("True", Result("vkontakte"));
            Assert.Equal("True", Result("facebook"));
            // Issued records each token as path, user and token, so a prefix check confirms each
            // provider address issued a token to its own user.
            Assert.Contains(_fixture.Provider.Issued, i => i.StartsWith("/vk/access_token vic "));
            Assert.Contains(_fixture.Provider.Issued, i => i.StartsWith("/fb/access_token fay "));
        }
    }
}
