/*
 * Configures the process-wide logging pipeline: console output, a dated log file in the shared log
 * folder, and an OpenTelemetry exporter that sends records over OTLP to a fixed remote collector.
 * Every exported record carries a resource describing the service version, host OS, process
 * architecture and runtime. That resource is built once, when the exporter is added.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Exporter;
using OpenTelemetry.Logs;
using OpenTelemetry.Resources;
using Speckle.Desktop.Services.Utils;

namespace Speckle.Desktop.Services;

#pragma warning disable CA1724
internal static class Logging
{
  private static readonly Uri s_seqDevEndpoint = new("https://seq-dev.logging.example/ingest/otlp/v1/logs");
  /// <summary>
  /// Immutable, so the header set cannot change after startup; InitializeOtelLogging joins it into
  /// the exporter's single header string.
  /// </summary>
  private static readonly IReadOnlyDictionary<string, string> s_seqHeaders = new Dictionary<string, string>()
  {
    { "X-Seq-ApiKey", "<SEQ_API_KEY>" },
  }.ToImmutableDictionary();

  public static IServiceCollection AddSpeckleLogging(this IServiceCollection services) =>
    services.AddLogging(loggingBuilder =>
    {
      loggingBuilder.AddConsole();
      loggingBuilder.AddFile(Path.Combine(Consts.LogFileFolder, "DesktopServices-{Date}.log"));
      loggingBuilder.AddSeqDev();
    });

  public static void AddSeqDev(this ILoggingBuilder loggingBuilder)
  {
    ResourceBuilder resourceBuilder = CreateResourceBuilder();
    InitializeOtelLogging(loggingBuilder, s_seqDevEndpoint, s_seqHeaders, resourceBuilder);
  }

  private static void InitializeOtelLogging(
    ILoggingBuilder loggingBuilder,
    Uri endpoint,
    IReadOnlyDictionary<string, string> headers,
    ResourceBuilder resourceBuilder
  )
  {
    loggingBuilder.AddOpenTelemetry(options =>
    {
      options
        .AddOtlpExporter(exporter =>
        {
          // Records are posted as protobuf over HTTP to the endpoint exactly as given.
          exporter.Protocol = OtlpExportProtocol.HttpProtobuf;
          exporter.Endpoint = endpoint;
          StringBuilder headerBuilder = new();
          // Headers are joined as comma-separated key=value pairs, and the flag puts a comma
          // before every pair except the first; for example, entries A→1 and B→2 give "A=1,B=2",
          // and an empty dictionary gives an empty string.
          var hasPrevious = false;
          foreach (var pair in headers)
          {
            if (hasPrevious)
            {
              headerBuilder.Append(',');
            }
            else
            {
              hasPrevious = true;
            }
            headerBuilder.Append(pair.Key).Append('=').Append(pair.Value);
          }

          exporter.Headers = headerBuilder.ToString();
        })
        .SetResourceBuilder(resourceBuilder);
    });
  }

  private static ResourceBuilder CreateResourceBuilder()
  {
    // The version is trimmed of build metadata by GetVersion, and the same value feeds both the
    // service version and connector.name.
    string version = Assembly.GetExecutingAssembly().GetVersion();

    return ResourceBuilder
      .CreateEmpty()
      .AddService("speckle", null, version)
      .AddAttributes(
        new[]
        {
          new KeyValuePair<string, object>("connector.name", "Speckle Desktop Services " + version),
          new("connector.slug", "desktop-services"),
          new("os.name", Environment.OSVersion.ToString()),
          new("os.type", RuntimeInformation.ProcessArchitecture.ToString()),
          new("os.slug", DetermineHostOsSlug()),
          new("runtime.name", RuntimeInformation.FrameworkDescription),
        }
      );
  }

  /// <summary>
  /// Returns the informational version with everything from the first '+' dropped, so "1.2.3+abc"
  /// becomes "1.2.3". A string with no '+', or one starting with '+' (index 0), is returned whole,
  /// and a missing attribute yields an empty string.
  /// </summary>
  private static string GetVersion(this Assembly assembly)
  {
    var fullVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
    if (fullVersion is null)
    {
      return string.Empty;
    }

    var separatorIndex = fullVersion.IndexOf('+');
    return separatorIndex > 0 ? fullVersion.Substring(0, separatorIndex) : fullVersion;
  }

  /// <summary>
  /// Tests Windows, macOS and Linux in turn, and falls back to the runtime's free-form OS
  /// description for any other platform.
  /// </summary>
  private static string DetermineHostOsSlug()
  {
    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
    {
      return "Windows";
    }

    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
    {
      return "MacOS";
    }

    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
    {
      return "Linux";
    }

    return RuntimeInformation.OSDescription;
  }
}
