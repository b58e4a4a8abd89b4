/*
 * Declares two configuration interfaces for the tests. It checks the environment-variable
 * configuration provider against them, and also checks the comma-separated exclude patterns of
 * ScanFilePattern.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Xunit;

namespace Security.Tests.Infrastructure;

public interface ITestDatabase
{
    string Host { get; }
}

public interface ITestServiceConfiguration
{
    string TestServiceName { get; }

    /// <summary>
    /// Used when TestRetryCount is unset, and the test expects 5.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 5)]
    int TestRetryCount { get; }

    /// <summary>
    /// The default string is split on the comma, giving a and b.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "a,b")]
    string[] Tags { get; }

    ITestDatabase TestDatabase { get; }
}

/// <summary>The environment-variable configuration binder (022 over the Config.Net stand-in) and the exclude patterns.</summary>
public class ConfigurationAndPatternTests
{
    [Fact]
    public void BinderReadsVariablesWithDefaultsNestedKeysAndRejectsMissingRequiredValues()
    {
        // A random value, so the assertion proves the variable was read in this run.
        var prefix = "T" + Guid.NewGuid().ToString("N")[..6];
        Environment.SetEnvironmentVariable("TestServiceName", null);
        Environment.SetEnvironmentVariable("TESTDATABASE_HOST", null);
        // With both required values cleared, loading must throw.
        Assert.ThrowsAny<Exception>(() => new ConfigurationProvider().LoadFromEnvironmentVariables<ITestServiceConfiguration>());

        Environment.SetEnvironmentVariable("TestServiceName", prefix);
        Environment.SetEnvironmentVariable("TESTDATABASE_HOST", "db.local");
        try
        {
            var configuration = new ConfigurationProvider().LoadFromEnvironmentVariables<ITestServiceConfiguration>();
            Assert.Equal(prefix, configuration.TestServiceName);
            Assert.Equal(5, configuration.TestRetryCount);
            Assert.Equal(new[] { "a", "b" }, configuration.Tags);
            // TestDatabase.Host is read as written first, then as TESTDATABASE_HOST.
            Assert.Equal("db.local", configuration.TestDatabase.Host);

            Environment.SetEnvironmentVariable("TestRetryCount", "7");
            // A set variable overrides the declared default.
            Assert.Equal(7, new ConfigurationProvider().LoadFromEnvironmentVariables<ITestServiceConfiguration>().TestRetryCount);
        }
        finally
        {
            // Cleared in finally, so no value is left behind even when an assertion fails.
            Environment.SetEnvironmentVariable("TestServiceName", null);
            Environment.SetEnvironmentVariable("TESTDATABASE_HOST", null);
            Environment.SetEnvironmentVariable("TestRetryCount", null);
        }
    }

    [Fact]
    public void ExcludePatternsMatchTheWholePathOrTheFileNameIgnoringCase()
    {
        var pattern = new ScanFilePattern("*.min.js, */test/*");

        // Matching ignores case, so MIN matches min.
        Assert.True(pattern.IsMatchingAnyPattern("/src/app/Vendor.MIN.js"));
        Assert.True(pattern.IsMatchingAnyPattern("/src/test/a.txt"));
        // Anchored: a name that only contains the pattern does not match.
        Assert.False(pattern.IsMatchingAnyPattern("/src/app.min.js.map"));
        Assert.False(pattern.IsMatchingAnyPattern("/src/tests/a.txt"));
        // An empty pattern string matches nothing.
        Assert.False(new ScanFilePattern("").IsMatchingAnyPattern("/a"));
    }
}
