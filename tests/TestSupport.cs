using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xunit;

// The workers read and empty shared queues (the EmailSend table, the mailboxes), so no test runs
// beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace velbeVo.Tests
{
    public static class TestSupport
    {
        /// <summary>A name no earlier run has used, so tests pass again on the same database.</summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A client of the running web app, signed in as the seed user admin.</summary>
        public static HttpClient SignIn()
        {
            var web = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://127.0.0.1:8080/") };
            web.PostAsync("Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", "admin" }, { "password", "admin" } })).Wait();
            return web;
        }
    }
}
