using System.Linq;
using System.Reflection;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace ObmeRix.Tests
{
    public class AnalyzerTests
    {
        /// <summary>
        /// The analyzer's messages (read by the runner and the rules) come from the .resx embedded
        /// under the name its class asks for; a wrong name leaves every message null.
        /// </summary>
        [Theory]
        [InlineData("BelraVex.ObmeRix.AnalyzerResources", "ExtensionLogFile", "{0}.log")]
        [InlineData("BelraVex.ObmeRix.Cpp.CppAnalyzerResources", "CannotOpenProject", null)]
        public void EveryMessageOfTheAnalyzerResourcesIsFound(string className, string key, string expected)
        {
            var type = typeof(ErrorInfo).Assembly.GetType(className, true);
            var messages = type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                               .Where(property => property.PropertyType == typeof(string))
                               .ToDictionary(property => property.Name, property => (string)property.GetValue(null));

            Assert.NotEmpty(messages);
            Assert.All(messages, message => Assert.False(string.IsNullOrEmpty(message.Value), message.Key));
            if (expected != null)
                Assert.Equal(expected, messages[key]);
        }
    }
}
