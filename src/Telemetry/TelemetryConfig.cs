/*
 * Holds the telemetry settings as a Unity asset made from the DcgAssets menu. Each private
 * serialized field is edited in the Inspector and read through a matching read-only property. Most
 * properties return the stored value unchanged. The queue capacity, flush size and timeout are
 * clamped to at least 1, and the key never comes back as null.
 */
using UnityEngine;

#pragma warning disable 414

namespace Telemetry
{
	/// <summary>
	/// CreateAssetMenu adds this type under Assets &gt; Create, so settings live in a project asset
	/// instead of in code or scene objects.
	/// </summary>
	[CreateAssetMenu(menuName = "DcgAssets/Telemetry Config")]
	public class TelemetryConfig : ScriptableObject
	{
		[Tooltip("Notice: always on after a one-time notice (closed alpha). OptIn: off until the player agrees (public builds).")]
		[SerializeField]
		private TelemetryConsentMode _consentMode;
        
		[Tooltip("Where development builds and the Editor send. May be http:// for a local listener.")]
		[SerializeField]
		private string _devEndpoint;
        
		[Tooltip("Where release builds send. Must be https:// - a release build with anything else sends nothing, unless Allow Insecure Http In Release is set.")]
		[SerializeField]
		private string _releaseEndpoint;
        
		[Tooltip("Lets a release (non-development) build send to an http:// endpoint - for a demo build against a local collector. " +
		         "Also needs Player Settings > Allow downloads over HTTP = Always allowed. Turn both off before a public build.")]
		[SerializeField]
		private bool _allowInsecureHttpInRelease;
        
		[Tooltip("Key for the X-Signature header. NOT a secret: it ships in the build and only filters bots and casual noise. " +
		         "Nothing may rely on it for authentication.")]
		[SerializeField]
		private string _hmacKey;
        
		[Tooltip("Opened by the privacy link on the opt-in question. Empty hides the link.")]
		[SerializeField]
		private string _privacyNoteUrl;
        
		[Tooltip("Telemetry is disabled in the Editor unless this is set. With it set, the Editor behaves as a development build.")]
		[SerializeField]
		private bool _enableInEditor;
        
		[Tooltip("Development builds only: accept a self-signed certificate, for a local https listener. " +
		         "The code behind this flag is not compiled into release builds.")]
		[SerializeField]
		private bool _acceptSelfSignedInDevelopment = true;
        
		[Tooltip("Most payload files the queue keeps. Adding to a full queue drops the oldest. Shared with the server contract.")]
		[SerializeField]
		private int _queueCapacity = 50;
        
		[Tooltip("Economy events buffered before they are flushed into the queue as one payload. Shared with the server contract.")]
		[SerializeField]
		private int _economyFlushSize = 20;
        
		[Tooltip("Seconds before a request is given up on. The file stays queued for the next attempt. Shared with the server contract.")]
		[SerializeField]
		private int _timeoutSeconds = 10;
        
		[Tooltip("Log every enqueue, send and failure. Failures are never warnings or errors: a server being down is an expected state.")]
		[SerializeField]
		private bool _verboseLog;
		/// <summary>
		/// The fields stay private with getters only, so runtime code can read the settings but
		/// only the asset itself changes them.
		/// </summary>
		public TelemetryConsentMode ConsentMode => _consentMode;
		public string DevEndpoint => _devEndpoint;
		public string ReleaseEndpoint => _releaseEndpoint;
		public bool AllowInsecureHttpInRelease => _allowInsecureHttpInRelease;
		/// <summary>
		/// Null is turned into an empty string so callers can use the key without a null check.
		/// </summary>
		public string HmacKey => _hmacKey ?? string.Empty;
		public string PrivacyNoteUrl => _privacyNoteUrl;
		public bool EnableInEditor => _enableInEditor;
		public bool AcceptSelfSignedInDevelopment => _acceptSelfSignedInDevelopment;
		public bool VerboseLog => _verboseLog;
		/// <summary>
		/// Mathf.Max keeps a bad Inspector value usable: 0 or -3 gives a capacity of 1, while 50
		/// stays 50.
		/// </summary>
		public int QueueCapacity => Mathf.Max(1, _queueCapacity);
		/// <summary>
		/// Clamped the same way, so a flush size of 0 becomes 1 and every buffered event can still
		/// be flushed.
		/// </summary>
		public int EconomyFlushSize => Mathf.Max(1, _economyFlushSize);
		/// <summary>
		/// Clamped to at least one second: a 0 or negative Inspector value becomes 1, not an
		/// immediate or unbounded wait.
		/// </summary>
		public int TimeoutSeconds => Mathf.Max(1, _timeoutSeconds);
	}
}
