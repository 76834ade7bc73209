/*
 * Round-trips a Login object through PlatformApi.storeLoginInfo and getLoginInfo, using hand-built
 * HttpContexts that each carry an in-process session. The kind argument chooses where the login
 * goes. The tests check that it reads back, that a cookie alone restores it and refills the
 * session, and that a changed cookie value yields an empty Login instead.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Microsoft.Net.Helper;
using Xunit;

namespace Helper.Tests {

    public class Login {

        public string Name { get; set; }

        public int Id { get; set; }
    }

    public class LoginTests {

        private const string StoreName = "login";

        /// <summary>
        /// Each call gives a fresh request, response and empty session, so a second context sees
        /// only the cookie passed in, as a later request would.
        /// </summary>
        private static HttpContext NewContext(HttpCookie cookie = null) {
            HttpRequest request = new HttpRequest("", "http://127.0.0.1/", "");
            if (cookie != null)
            {
                request.Cookies.Add(cookie);
            }
            HttpContext context = new HttpContext(request, new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("id", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        /// <summary>
        /// Returns the cookie that storing wrote to the response, or null when the chosen kind
        /// wrote none.
        /// </summary>
        private static HttpCookie Store(int kind, HttpContext context) {
            PlatformApi.storeLoginInfo(kind, new Login { Name = "ann", Id = 7 }, new HttpResponseWrapper(context.Response),
                new HttpSessionStateWrapper(context.Session), StoreName);
            // HttpResponse.Cookies.Get would add a missing cookie, so absence is checked first.
            return Array.IndexOf(context.Response.Cookies.AllKeys, StoreName) < 0 ? null : context.Response.Cookies.Get(StoreName);
        }

        private static Login Read(HttpContext context) {
            return PlatformApi.getLoginInfo<Login>(new HttpRequestWrapper(context.Request), new HttpSessionStateWrapper(context.Session), StoreName);
        }

        [Fact]
        public void StoredLoginIsReadBack() {
            HttpContext context = NewContext();
            Store(2, context);
            Login login = Read(context);
            Assert.Equal("ann", login.Name);
            Assert.Equal(7, login.Id);
        }

        [Fact]
        public void KindChoosesSessionOrCookie() {
            HttpContext sessionOnly = NewContext();
            // Kind 0 writes only the session and kind 1 writes only the cookie.
            Assert.Null(Store(0, sessionOnly));
            Assert.NotNull(sessionOnly.Session[StoreName]);

            HttpContext cookieOnly = NewContext();
            Assert.NotNull(Store(1, cookieOnly));
            Assert.Null(cookieOnly.Session[StoreName]);
        }

        [Fact]
        public void CookieAloneGivesTheLoginAndFillsTheSession() {
            HttpCookie cookie = Store(1, NewContext());
            // The stored value is not the name in plain text.
            Assert.DoesNotContain("ann", cookie.Value);

            HttpContext next = NewContext(new HttpCookie(StoreName, cookie.Value));
            Assert.Equal("ann", Read(next).Name);
            Assert.Equal(7, ((Login)next.Session[StoreName]).Id);
        }

        [Fact]
        public void TamperedCookieGivesANewLogin() {
            string value = Store(1, NewContext()).Value;
            // The character at index 10 is swapped for a different one (A becomes B, anything else
            // becomes A), so the value changes in exactly one place; it must be at least 11
            // characters long.
            string tampered = value.Substring(0, 10) + (value[10] == 'A' ? 'B' : 'A') + value.Substring(11);

            HttpContext next = NewContext(new HttpCookie(StoreName, tampered));
            Login login = Read(next);
            // A rejected cookie still gives a Login, only with default values, and nothing is put
            // into the session.
            Assert.Null(login.Name);
            Assert.Null(next.Session[StoreName]);
        }
    }

}
