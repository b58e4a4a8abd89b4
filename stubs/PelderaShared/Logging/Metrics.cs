/*
 * Stand-in for the maker's logging library (Peldera.Logging.Metrics): metrics are written through
 * the logger as log entries.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.Logging.Metrics
{
    public enum MetricType
    {
        Count,
        WallClockTimeMs,
        Bytes,
        latency
    }

    public interface IMetric
    {
        string Name { get; }
        Dictionary<string, string> Dimensions { get; set; }
        Dictionary<string, double> Measurements { get; set; }
        double Value { get; set; }
        MetricType Type { get; set; }
    }

    public class ExtendedMetric : IMetric
    {
        public ExtendedMetric(string name) => Name = name;

        public string Name { get; }
        public Dictionary<string, string> Dimensions { get; set; } = new();
        public Dictionary<string, double> Measurements { get; set; } = new();
        public double Value { get; set; }
        public MetricType Type { get; set; }
    }
}

namespace Peldera.Logging.Metrics.Extensions
{
    public sealed class MetricBuilder
    {
        private readonly IExtendedLogger _logger;
        private readonly ExtendedMetric _metric;

        public MetricBuilder(IExtendedLogger logger, string name)
        {
            _logger = logger;
            _metric = new ExtendedMetric(name) { Type = MetricType.Count };
        }

        public MetricBuilder WithDimension(string name, string value)
        {
            _metric.Dimensions[name] = value;
            return this;
        }

        public MetricBuilder WithMillisecondsValue(double value)
        {
            _metric.Value = value;
            _metric.Type = MetricType.WallClockTimeMs;
            return this;
        }

        public MetricBuilder WithBytesValue(double value)
        {
            _metric.Value = value;
            _metric.Type = MetricType.Bytes;
            return this;
        }

        public void Send() => _logger.WriteMetric(_metric);
    }

    public static class MetricExtensions
    {
        public static MetricBuilder BuildMetric(this IExtendedLogger logger, string name) => new(logger, name);
    }
}
