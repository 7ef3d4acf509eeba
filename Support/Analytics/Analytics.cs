/*
 * Reports errors, screens, tracked events and user identity to Segment, and mirrors each report as
 * a log message on the messaging bus. One shared instance sets up the Segment client with the
 * write key when it is first touched, so all calls go through Instance. Sends to Segment happen
 * only when Segment is enabled (forced or by configuration) and a user id is stored. Error, Screen
 * and Track publish their log line whether or not Segment is used. Each send attaches a context
 * built from application, OS, device, locale and primary screen details.
 */
using Segment;
using Segment.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Support.Analytics
{
  using DebugMessagePayload = Support.Messaging.DebugMessagePayload;
  using Messaging = Support.Messaging.Messaging;
  using SyriVexConfigurationManager = Support.Storage.SyriVexConfigurationManager;

  public class Analytics
  {
    /// <summary>
    /// Holds the username last logged for each user id, so Identify publishes a log line only the
    /// first time an id is seen or when its username changes.
    /// </summary>
    private readonly IDictionary<string, string> _identified = new Dictionary<string, string>();
    public static Analytics Instance { get; } = new Analytics();

    /// <summary>
    /// Private so that Instance is the only instance; Segment must be initialised here before any
    /// Client call in the methods below.
    /// </summary>
    private Analytics()
    {
      Segment.Analytics.Initialize(VelririxSettings.SegmentWriteKey);
    }

    #region Properties
    private bool OkUser => !string.IsNullOrEmpty(SyriVexConfigurationManager.UserId);
    /// <summary>
    /// A settings flag can force sending on even when the stored configuration has it off.
    /// </summary>
    private bool SegmentEnabled => VelririxSettings.SegmentForceEnabled || SyriVexConfigurationManager.SegmentEnabled;
    #endregion

    public void Error(string name, string description)
    {
      // Errors go to Segment as a track event named by name, with the description as its one
      // property.
      if (SegmentEnabled && OkUser)
        Segment.Analytics.Client.Track(
          SyriVexConfigurationManager.UserId,
          name,
          new Dictionary<string, dynamic> { { "description", description } },
          SegmentOptions()
        );

      var msg = $"Analytics.Error: {name}, Description: {description}";
      Messaging.Publish(
        Messaging.TOPIC_LOG_MESSAGE,
        new DebugMessagePayload(msg, DebugMessageType.Error)
      );
    }

    public void Identify()
    {
      if (SegmentEnabled && OkUser)
      {
        // The identify call goes to Segment on every call while enabled; only the log line below
        // is deduplicated.
        Segment.Analytics.Client.Identify(
          SyriVexConfigurationManager.UserId,
          SegmentTraits()
        );

        // For example, a first call for id A with username x logs and stores A=x; a repeat with x
        // stays silent, and a later call with username y logs again and stores A=y.
        if (!_identified.ContainsKey(SyriVexConfigurationManager.UserId) || _identified[SyriVexConfigurationManager.UserId] != SyriVexConfigurationManager.Username)
        {
          var msg = $"Analytics.Identify: {SyriVexConfigurationManager.UserId} => {SyriVexConfigurationManager.Username}";
          Messaging.Publish(Messaging.TOPIC_LOG_MESSAGE, new DebugMessagePayload(msg, DebugMessageType.Info));
          _identified[SyriVexConfigurationManager.UserId] = SyriVexConfigurationManager.Username;
        }
      }
    }

    public void Screen(string name, IDictionary<string, dynamic> properties = null)
    {
      if (SegmentEnabled && OkUser)
        Segment.Analytics.Client.Screen(
            SyriVexConfigurationManager.UserId,
            name,
            properties,
            SegmentOptions()
        );

      // A null properties dictionary leaves the suffix empty, so the log line holds only the event
      // name.
      var properties_msg = properties == null ? "" : $", Properties: {properties.ToString()}";
      var msg = $"Analytics.Screen: {name}" + properties_msg;
      Messaging.Publish(
        Messaging.TOPIC_LOG_MESSAGE,
        new DebugMessagePayload(msg, DebugMessageType.Info
        ));
    }

    public void Track(string name, IDictionary<string, dynamic> properties = null)
    {
      if (SegmentEnabled && OkUser)
        Segment.Analytics.Client.Track(
            SyriVexConfigurationManager.UserId,
            name,
            properties,
            SegmentOptions()
        );

      var properties_msg = properties == null ? "" : $", Properties: {properties.ToString()}";
      var msg = $"Analytics.Track: {name}" + properties_msg;
      Messaging.Publish(
        Messaging.TOPIC_LOG_MESSAGE,
        new DebugMessagePayload(msg, DebugMessageType.Info)
      );
    }

    /// <summary>
    /// Traits carry only the username and are used both by Identify and inside the context of every
    /// event sent.
    /// </summary>
    private Traits SegmentTraits()
    {
      return new Traits()
      {
        { "name", SyriVexConfigurationManager.Username },
      };
    }

    /// <summary>
    /// The context is rebuilt on each call, so locale, time zone and screen values are read at send
    /// time; the screen values come from the primary display only.
    /// </summary>
    private Options SegmentOptions()
    {
      // see https://segment.com/docs/connections/spec/common/ for field info
      var context = new Context()
      {
        {
          "app", new Dict() {
            { "build",    VelririxSettings.BuildNumber },
            { "name",     SyriVexConfigurationManager.ApplicationTitle },
            { "namespace",AppConstants.AppNamespace },
            { "version",  VelririxSettings.ApplicationVersion },
            { "deviceid", SyriVexConfigurationManager.DeviceId },
          }
        },
        {
          "os", new Dict() {
            { "name",        Environment.OSVersion.VersionString },
            { "version",     Environment.OSVersion.Version.ToString() },
            { "servicepack", Environment.OSVersion.ServicePack },
            { "platform",    Environment.OSVersion.Platform.ToString() },
            { "64bit",       Environment.Is64BitOperatingSystem },
          }
        },
        {
          "device", new Dict() {
             { "name",      Environment.MachineName },
             { "processors",Environment.ProcessorCount },
          }
        },
        { "timezone",   TimeZoneInfo.Local.DisplayName },
        { "locale",     CultureInfo.CurrentCulture.Name },
        {
          "screen", new Dict()
          {
            { "density", System.Windows.Forms.Screen.PrimaryScreen.BitsPerPixel },
            { "height",  System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height },
            { "width",   System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width },
          }
        },
        { "traits", SegmentTraits() }
      };

      // SetContext returns the options object, which is then handed back to the caller.
      var options = new Options();
      return options.SetContext(context);
    }
  }
}
