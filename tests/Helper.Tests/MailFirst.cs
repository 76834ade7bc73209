using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Helper.Tests.MailFirst", "Helper.Tests")]

namespace Helper.Tests {

    /// <summary>
    /// Under Mono, the first HttpContext made in the test domain swaps in System.Web's
    /// configuration system, which no longer reads App.config (LogSmtpHost, the SMTP port).
    /// So the mail tests run first, and no test runs beside another.
    /// </summary>
    public class MailFirst : ITestCollectionOrderer {

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) {
            return testCollections.OrderBy(c => c.DisplayName.Contains(nameof(MailTests)) ? 0 : 1);
        }
    }

}
