/*
 * Keeps a cloud license session for this machine. A session read from the local store is checked
 * by date and RSA signature. If it passes, it is refreshed against the license server on a
 * background STA thread; if it fails, a few synchronous refreshes are tried before the login
 * window opens. RequestLicense logs in with credentials, offers a trial when the server allows
 * one, and saves the signed session it receives. All server calls go through the nested request
 * helper, which sends JSON and turns network and HTTP failures into error lists. _currentSession
 * and the stored session file are the shared state, and LicenseInfoReceived fires when a session
 * is adopted or replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using TorlaRio.Core;
using TorlaRio.Core.CompositeRoles.UI;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.Core.UI.Dialogs;
using Newtonsoft.Json;
using System.Threading;

namespace TorlaRio.Licenses.LicProtector
{
	public class CloudLicenseProvider : ILicenseProvider, ILicenseOnlineValidator, ICloudLicenseHandler
	{
		/// <summary>
		/// Every result built in this class sets only one of the two properties: the deserialized
		/// entity or the error list.
		/// </summary>
		private class RequestResult<T> where T : CloudIdBasedEntity
		{
			public T EntityResult { get; set; }
			public ErrorList ErrorList { get; set; }
		}

		private const string _SessionFileName = "CloudSession";
		/// <summary>
		/// The constructor replaces this with the LicenseServerUrl setting when that setting is not
		/// empty. Requests made with the staging flag ignore it and use _StagingUrl instead.
		/// </summary>
		public string _Url = "https://console.example/capi/";

		/// <summary>
		/// Milliseconds in one second, so _RequestTimeOut is 10 * 1000 = 10000 ms, the unit
		/// HttpWebRequest.Timeout expects.
		/// </summary>
		const int _SecondsPeriod = 1000;
		const int _RequestTimeOut = 10 * _SecondsPeriod;
		
		/// <summary>
		/// HasValidSignature loads this key to verify server-signed sessions when the Staging flag
		/// is off.
		/// </summary>
		private const string _PubKey = @"<RSAKeyValue><Modulus>lwRbUgs8MtxvCGkLJ8/Dgo6MaDTc8jU8bOMq5Zdz7IjASP0ILKz3mpVdQsh+K3pztzg8pucOMIUt1qUkfA+gFP6jV85ugjt3hOcvigsMwDdY16OfOWvyoVNDDY1q5qD86RuZ2HpBQKIky03e4yAmaxvc9N+No012zW1yUGApfuxBTmRkFF9rogafn048hN2SJWUUOxkLihO54U3/FyiiRil5PWgLh2NAEQPiD8brZMEwqM/OaTHYGDWCRvOO+/S5aaL44pmahSoIxEgIxDYbdha+jwacOXD5LlY+8duI56HEnbNR4+zcLoN8U7jXPTrZjYAfSTPgxMK+dC9bmhv8Kw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		private const string _StagingUrl = "https://console-staging.example/capi/";

		/// <summary>
		/// HasValidSignature loads this key instead when the Staging setting flag is on.
		/// </summary>
		private const string _StagingPubKey = @"<RSAKeyValue><Modulus>1Kf8ITDanKexrIkOXCymZ6dHtsgPr4PPxZDM9uvJn8gFbPlI7c0WDof5a6JwHsZLv5K6PwK+aEcAe57FU5hizpVVvOop2/mkgJjNhug0hZX4Gg07S1urkmcanU5RTMY1SCjIxL38o78FJR4M4h1VHSbplN7ecTuHu7D+6Z4onixz7oQ3cItbeVAe2yU0ZVl0/U2OF2IE9QULz2h9mN7Ab/VLjnjqpNCnUI9qFcz06Ip9YhUA75y8F5UIzoOHJ2m3WIIaCBoJjPnhCkwv3lmwqlRQZylIE/yUJ690jDTOHEZzP8Nr7Q9b4T5I1LATBo29FIrf9YRhswWXP6tMxavUmw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private bool staging = false;

		/// <summary>
		/// The helper is built after the URL override so it sends to the configured server. The
		/// proxy factory is kept so GetLicenseSessionKey can build its own helper later.
		/// </summary>
		public CloudLicenseProvider(Func<IWebProxy> webProxy)
		{
			_proxyProvider = webProxy;
			if (!string.IsNullOrEmpty(SystemSettings.Instance.GetSetting("LicenseServerUrl")))
			{
				_Url = SystemSettings.Instance.GetSetting("LicenseServerUrl");
			}
			_requestHelper = new LicenseRequestHelper(_proxyProvider, _Url);

			staging = SystemSettings.Instance.GetSettingFlag("Staging");
		}

		/// <summary>
		/// Together with _lastKey, this caches the most recent generated key so
		/// GetLicenseSessionKey can reuse it for four minutes without a server call.
		/// </summary>
		private DateTime _lastKeyTime;
		private string _lastKey;

		public LicenseInfo License
		{
			get { return _licenseInfo; }
		}

		private string _errorMessage;

		public bool HasError
		{
			get { return !string.IsNullOrWhiteSpace(_errorMessage); }
		}

		public string ErrorMessage => _errorMessage;

		/// <summary>
		/// UpdateLicenseInfo overwrites the login, name, dates and NeedToConnectToServer on each
		/// call. The code in this class never changes the client type or feature list set here.
		/// </summary>
		LicenseInfo _licenseInfo = new LicenseInfo()
		{
			ClientType = ClientType.Trial,
			Features = new List<FeatureInfo>
				               {
							       new FeatureInfo() {Name = "MyName", ValidUntil = DateTime.Now.AddDays(3), LicenseKey = new FeatureInfo.KeyData() { Key = "khhkhj" },IsDemoVersion=true }
				               }
		};

		LicenseRequestHelper _requestHelper;

		CloudSession _currentSession;

		Func<IWebProxy> _proxyProvider;

		public void ValidateLicense()
		{
			// Serializes validations on this instance; the background refresh thread it may start
			// does not take this lock.
			lock (this)
			{
				var sessionFromStore = UpdateLicenseInfo();

				RequestResult<CloudSession> request = null;
				// A stored session is adopted and announced before it is checked, so listeners
				// receive it even if it later turns out to be stale.
				if (sessionFromStore != null)
				{
					_currentSession = sessionFromStore;
					if (LicenseInfoReceived != null)
					{
						LicenseInfoReceived(this, new LicenseInfoReceivedEventArgs()
						{
							CurrentCloudSession = sessionFromStore
						});
					}
				}
				if (sessionFromStore != null)
				{
					// A valid stored session returns at once. The server refresh runs on its own
					// STA thread so validation is not held up by up to 50 attempts.
					if (IsValidSession(sessionFromStore))
					{
						Thread th = new Thread(UpdateSessionInBackground);
						th.SetApartmentState(ApartmentState.STA);
						th.Start();
						return;
					}
					else
					{
						_currentSession.ProductVersion = "7.0.0";
						// Three synchronous attempts with no pause between them, because sleeping
						// only happens when maxLoopCount is above 10.
						UpdateSession(3);
                        if (_currentSession != null)
                        {
                            // A session that ended before today shows the expiry dialog and then
                            // falls through to the login window. Only a session with a nonzero Id
                            // that now passes the checks returns early.
                            if (_currentSession.ValidUntil < DateTime.Now.Date)
                            {
								DialogManager.ShowExpiryMessage(daysLeft: -1, serial: "", trial: _currentSession.Trial, needToConnectToServer: _licenseInfo.NeedToConnectToServer);
                            } else if (_currentSession.Id > 0 && IsValidSession(_currentSession))
                            {								
								return;
							}
                        }                      
					}
				}
				// Reached when nothing was stored or no refresh produced a usable session. The
				// error stays LoginCancelled unless a successful RequestLicense clears it, and the
				// license info is then reread from the store.
				if (request == null)
				{
					_errorMessage = "LoginCancelled";
					DialogManager.ShowLoginWindow(this);
					UpdateLicenseInfo();
				}
			}
		}

		/// <summary>
		/// Copies the stored session into _licenseInfo and returns it; with nothing stored it fills
		/// empty values and returns null. Example: ValidUntil yesterday and LicenseValidUntil in 20
		/// days give a DaysLeft below zero and servedDays above zero, so NeedToConnectToServer is
		/// true.
		/// </summary>
		private CloudSession UpdateLicenseInfo()
		{
		
			var session = StoreHelper.Read<CloudSession>(_SessionFileName);
			_licenseInfo.Login = session?.UserName ?? string.Empty;
			_licenseInfo.LicenseName = session?.LicenseName ?? string.Empty;
			_licenseInfo.ValidUntil = (session != null) ? session.LicenseValidUntil : DateTime.MinValue;
			_licenseInfo.LastHeartBeat = (session != null) ? session.LastHeartBeat : DateTime.MinValue;
			_licenseInfo.DaysLeft = (session != null) ? session.ValidUntil - DateTime.UtcNow : new TimeSpan(0);
			var servedDays = (session != null) ? session.LicenseValidUntil - DateTime.UtcNow : new TimeSpan(0);
			_licenseInfo.NeedToConnectToServer = _licenseInfo.DaysLeft <= TimeSpan.Zero && servedDays > TimeSpan.Zero;
			return session;
		}

		private void SetIsOnline(bool isOnline)
		{
			_licenseInfo.IsOnline = isOnline;
		}

		void RefreshLicense()
		{
		}

		/// <summary>
		/// Rebuilds the signed text by concatenating version, account, heartbeat date, system,
		/// trial flag (True or False), id and validity date with no separators. It then verifies
		/// that text against the Base64 signature with RSA and SHA-512. Changing any field, its
		/// order or its yyyyMMdd format makes every existing signature fail. A null or malformed
		/// Signature makes Convert.FromBase64String throw instead of returning false.
		/// </summary>
		private bool HasValidSignature(CloudSession session)
		{
			// A ValidUntil with no time part is used as is; any other value is converted to UTC
			// before its date is formatted.
			var licenseValidUntil = session.ValidUntil.Date == session.ValidUntil ? session.ValidUntil : session.ValidUntil.ToUniversalTime();
			var builder = new StringBuilder();
			builder.Append(session.Version).Append(session.AccountId).Append(session.LastHeartBeat.ToUniversalTime().ToString("yyyyMMdd")).Append(session.SystemId).Append(session.Trial).Append(session.Id).Append(licenseValidUntil.ToString("yyyyMMdd"));

			var csp = new RSACryptoServiceProvider(2048);
			csp.FromXmlString(staging ? _StagingPubKey : _PubKey);

			return csp.VerifyData(new UTF8Encoding().GetBytes(builder.ToString()), "SHA512", Convert.FromBase64String(session.Signature));
		}

		/// <summary>
		/// A session counts for the whole of its ValidUntil day, compared with the local date, and
		/// only if its signature verifies. The date test runs first, so expired sessions skip the
		/// RSA check.
		/// </summary>
		private bool IsValidSession(CloudSession session)
		{
			return (session.ValidUntil.Date >= DateTime.Now.Date && HasValidSignature(session));
		}

		private void ShowErrorMessage(string errorCode)
		{
			// NoLicense and NoMoreTrialsAvailable share one message; any other unlisted code shows
			// the unknown-error message.
			switch (errorCode)
			{
				case ErrorCodes.NoLicense:
				case ErrorCodes.NoMoreTrialsAvailable:
					UIMessages.NoLicenseAvailable.Show();
					break;
				case ErrorCodes.NotAuthorized:
					UIMessages.LoginFailed.Show();
					break;
				case ErrorCodes.MaximumSystemsReached:
					UIMessages.MaximumNumberOfSystemsReached.Show();
					break;
				case ErrorCodes.ConnectionError:
					UIMessages.ConnectionError.Show();
					break;
				case ErrorCodes.ConnectionFailed:
					UIMessages.ConnectionFailed.Show();
					break;
				default:
					UIMessages.UnknownError.Show();
					break;
			}
		}

		public bool IsDemoVersion()
		{
			return true;
		}

		public void ShowViewer()
		{
		}

		public void ShowKeyActivationWindow()
		{
		}

		public void PerformSilentActivation()
		{
		}

		public void Upload(string uniqueId)
		{
		}

		public void Upload()
		{
		}

		public void Refresh()
		{
		}

		public void Deactivate()
		{
			// With the file gone, the next ValidateLicense finds no stored session and goes
			// straight to the login window.
			StoreHelper.Delete<CloudSession>(_SessionFileName);
		}

		public void Transfer()
		{
		}

		public bool RefreshSession()
		{
			return true;
		}

		public void ReleaseSession()
		{
		}

		public event OnlineCheckFailedHandler OnOnlineCheckFailed;

		public void CallHome()
		{
		}

		public bool TrialRequested {get;set;}



		public event EventHandler<LicenseInfoReceivedEventArgs> LicenseInfoReceived;

		/// <summary>
		/// Runs on the thread started by ValidateLicense: up to 50 attempts with a five-minute
		/// sleep after each failed one, about 250 minutes in all.
		/// </summary>
		private void UpdateSessionInBackground()
		{
			UpdateSession(50);
		}

		/// <summary>
		/// Resubmits _currentSession until the server returns a session whose signature verifies.
		/// That session then replaces the current one and is saved over the stored file.
		/// </summary>
		private void UpdateSession(int maxLoopCount)
		{
			int loopCount = 0;
			while (loopCount < maxLoopCount)
			{
				var request = _requestHelper.SubmitSession(_currentSession, staging);
				if (request != null)
				{
					if (request.ErrorList != null && request.ErrorList.InError)
					{
						if (request.ErrorList.Errors.Count > 0)
						{
							bool isServerError = true;
							foreach (var err in request.ErrorList.Errors)
							{
								// Zeroing the Id makes the next submit a POST and stops
								// ValidateLicense from returning early on this session. Errors
								// after this one in the same reply are not examined.
								if (err.ErrorCode == ErrorCodes.NoLicense)
								{
									_currentSession.Id = 0;
									StoreHelper.Save(_currentSession, _SessionFileName);
									break;
								}
								if (err.ErrorCode == ErrorCodes.ConnectionFailed)
								{
									isServerError = false;
								}
                                // Errors are shown on every attempt of a short foreground run but
                                // only on the first attempt of a background run, so a background
                                // run shows messages at most once.
                                if (maxLoopCount < 10 || loopCount < 1 && maxLoopCount > 10) ShowErrorMessage(err.ErrorCode);
							}
							// IsOnline stays true for server-side errors and becomes false when an
							// examined error is ConnectionFailed.
							SetIsOnline(isServerError);
						}
					}
					else if (request.EntityResult != null && HasValidSignature(request.EntityResult))
					{
						// Listeners receive both the old and the new session before the swap.
						if (LicenseInfoReceived != null)
						{
							LicenseInfoReceived(this, new LicenseInfoReceivedEventArgs()
							{
								CurrentCloudSession = _currentSession,
								NewCloudSession = request.EntityResult
							});
						}
						_currentSession = request.EntityResult;
						StoreHelper.Save(_currentSession, _SessionFileName);
						return;
					}
				}
				// Null replies and replies with unverified signatures count as attempts too.
				loopCount++;
				//sleep for 5 minutes if repeated in background
				if (maxLoopCount > 10) Thread.Sleep(5 * 60 * 1000);
			}


		}

		/// <summary>
		/// Logs in with the user's credentials and returns an Error whose Message is empty on
		/// success. A single NoLicenceCanTrial error asks whether to start a trial and, on yes,
		/// repeats the request with Trial set. Any other single error, or a declined prompt, ends
		/// the loop.
		/// </summary>
		public Error RequestLicense(string email, string password)
		{
			int loopCount = 0;
			bool requestTrial = false;
			RequestResult<CloudSession> request = null;
			do
			{
				loopCount++;
				request = _requestHelper.RequestSession(email, password, requestTrial, staging);
				if (request != null)
				{
					if (request.EntityResult != null)
					{
						break;
					}
					else if (request.ErrorList != null && request.ErrorList.Errors.Count == 1)
					{
						var errorCode = request.ErrorList.Errors[0].ErrorCode;
						if (requestTrial || errorCode!="NoLicenceCanTrial" || UIMessages.RequestTrial.Show() != DialogMsg.DialogResult.Yes)
                        {
							break;
                        }
					}
					// Reached after the trial prompt is accepted. It is also reached when a reply
					// has neither an entity nor exactly one error, so such replies are retried as
					// trial requests.
					requestTrial = true;
				}
				else
				{
					break;
				}
			} while (loopCount <= 7);
			// After the loop, a count of 7 or 8 replaces whatever the last call returned with an
			// attempts-exceeded error.
			if (loopCount >= 7) request = new RequestResult<CloudSession> { ErrorList = new ErrorList("Max license attempts exceeded (" + 7 + ")") };
			if (request != null)
			{
				if (request.EntityResult != null)
				{
					// On success ErrorList is normally null, so a new UnknownError object carries
					// the outcome in its Message.
					var error = request.ErrorList?.Errors[0] ?? new Error("UnknownError", _errorMessage, new ErrorInfo());
					//License is expired 
					if (request.EntityResult.ValidUntil < DateTime.Now)
					{
						DialogManager.ShowExpiryMessage(daysLeft: -1, serial: "", trial: request.EntityResult.Trial, needToConnectToServer: false);
						System.Threading.Thread.Sleep(_SecondsPeriod * 1);
						// MessageShown marks that the expiry dialog was already displayed here.
						error.Message = "MessageShown";
						return error;
					}
					// A session that fails the date or signature check is neither adopted nor
					// saved.
					if (!IsValidSession(request.EntityResult))
					{
						error.Message = _errorMessage = "Unknown Error";
						return error;
					}
					var previousSession = _currentSession;
					_currentSession = request.EntityResult;
					StoreHelper.Save(request.EntityResult, _SessionFileName);
					if (LicenseInfoReceived != null)
					{
						LicenseInfoReceived(this, new LicenseInfoReceivedEventArgs()
						{
							CurrentCloudSession = previousSession,
							NewCloudSession = _currentSession
						});
					}
					// Clearing _errorMessage also clears HasError, including the LoginCancelled
					// value set by ValidateLicense.
					error.Message = _errorMessage = string.Empty;
					return error;
				}
				else if (request.ErrorList != null && request.ErrorList.Errors.Count == 1)
				{
					// The server's error code is replaced by a translated message before the error
					// is returned.
					_errorMessage = GetLocalMessage(request.ErrorList.Errors[0].ErrorCode);
					request.ErrorList.Errors[0].Message = _errorMessage;
					return request.ErrorList.Errors[0];
				}
			}
			_errorMessage = GetLocalMessage("UnknownError");
			var err1 = new Error("UnknownError", _errorMessage, new ErrorInfo());
			return err1;
		}

		/// <summary>
		/// Warns when the license ends within three days for a trial or five days otherwise. Days
		/// truncates, so 2 days 20 hours gives 2, and the dialog is told 3.
		/// </summary>
		private void ShowLicenseExpiry()
		{
			if (_currentSession == null || _currentSession.LicenseValidUntil == DateTime.MinValue)
				return;
			var days = (_currentSession.LicenseValidUntil - DateTime.Now).Days;
			if (days > (_currentSession.Trial ? 3 : 5)) return;
			    
			DialogManager.ShowExpiryMessage(days + 1, "", _currentSession.Trial, false);
		}

		/// <summary>
		/// Returns a translated message with a flag. The flag is true for a new or extended trial,
		/// an existing valid license, or an earlier request for the same email. It is false for
		/// other errors or when there is no reply.
		/// </summary>
		public KeyValuePair<string, bool> RequestTrial(string email, string firstName, string lastName)
		{
			var request = _requestHelper.SubmitTrialRequest(email, firstName, lastName, staging);
			if (request != null)
			{
				if (request.ErrorList != null && request.ErrorList.Errors.Count == 1)
				{
					var errorCode = request.ErrorList.Errors[0].ErrorCode;
					if (errorCode == "AccountHasValidLicense")
						return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.AccountHasValidLicense), true);
					else if (errorCode == "RequestExistsForEmail")
						return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.RequestExistsForEmail), true);
					else
						return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(GetMessage(errorCode)), false);
				}
				else if (request.EntityResult.NewAccount)
					return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.PasswordIsSent), true);
				else
					return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.TrialAddedForExistingAccount), true);
			}
			else
				return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.PasswordIsSent), false);

		}

		private string GetLocalMessage(string errorCode)
		{
			return TranslationHelper.GetTranslation(GetMessage(errorCode));
		}

		/// <summary>
		/// LicenceExpired and AccountToTrialExists are matched as literal strings; any unknown code
		/// maps to UnknownError.
		/// </summary>
		private ITranslatable GetMessage(string errorCode)
		{
			switch (errorCode)
			{
				case ErrorCodes.NoLicense:
					return Messages.NoLicense;
				case ErrorCodes.NoMoreTrialsAvailable:
					return TorlaRio.Core.Messages.NoMoreTrials;
				case "LicenceExpired":
					return Messages.LicenceExpired;
				case ErrorCodes.NotAuthorized:
					return Messages.NotAuthorized;
				case ErrorCodes.MaximumSystemsReached:
					return Messages.MaximumSystemsReached;
				case "AccountToTrialExists":
					return Messages.AccountToTrialExists;
				case ErrorCodes.ConnectionError:
					return Messages.ConnectionError;
				case ErrorCodes.ConnectionFailed:
					return Messages.ConnectionFailed;
				default:
					return Messages.UnknownError;
			}
		}

		public KeyValuePair<string, bool> RequestPasswordReset(string email)
		{
			return new KeyValuePair<string, bool>(TranslationHelper.GetTranslation(Messages.NotImplemented), false);
		}

		/// <summary>
		/// Fetches a key from the GenerateKey endpoint, or reuses the last one for four minutes
		/// after it was fetched. Returns null when there is no valid current session or the call
		/// fails. forcePost sends a POST without the Id in the path.
		/// </summary>
		public string GetLicenseSessionKey()
		{
			// _lastKeyTime starts at DateTime.MinValue, so the first call always goes to the
			// server.
			if (_lastKeyTime.AddMinutes(4) > DateTime.Now)
				return _lastKey;
			if (_currentSession == null)
				return null;
			if (!IsValidSession(_currentSession))
				return null;
			_currentSession.Sending = true;
			var request = new LicenseRequestHelper(_proxyProvider, _Url).SubmitRequest<CloudSession, CloudKey>(_currentSession, "GenerateKey", staging, true);
			if (request != null && request.EntityResult != null)
			{
				_lastKey = request.EntityResult.Key;
				_lastKeyTime = DateTime.Now;
				return _lastKey;
			}
			else
				return null;
		}

		/// <summary>
		/// Sends entities as JSON to the license API and wraps the outcome in a RequestResult.
		/// Network and HTTP failures it catches are returned as error lists.
		/// </summary>
		private class LicenseRequestHelper
		{
			Func<IWebProxy> _proxyProvider;
			string _url;
			/// <summary>
			/// Supplies the SystemId that identifies this machine in new session requests.
			/// </summary>
			private InformationCollector _collector = new InformationCollector();
			public LicenseRequestHelper(Func<IWebProxy> proxyProvider, string url)
			{
				_proxyProvider = proxyProvider;
				_url = url;
			}

			public RequestResult<CloudSession> RequestSession(string userName, string password, bool requestTrial, bool staging)
			{
				return SubmitSession(new CloudSession()
				{
					UserName = userName,
					Password = password,
					SystemId = _collector.GetSystemKey(),
					SystemName = System.Environment.MachineName,
					Trial = requestTrial,
					ProductVersion = "7.0.0"
				}, staging);
			}

			public RequestResult<CloudSession> SubmitSession(CloudSession session, bool staging)
			{
				// Sending makes the ShouldSerialize methods drop the product and feature flags
				// from the outgoing JSON.
				session.Sending = true;
				var result = this.SubmitRequest<CloudSession, CloudSession>(session, "Sessions", staging);
				return result;
			}

			public RequestResult<TrialRequest> SubmitTrialRequest(string email, string firstName, string lastName, bool staging)
			{
				return SubmitRequest<TrialRequest, TrialRequest>(new TrialRequest { Version = 1, Email = email, FirstName = firstName, LastName = lastName }, "TrialRequests", staging);
			}

			public RequestResult<S> SubmitRequest<T, S>(T requestObject, string subUrl, bool staging, bool forcePost = false)
				where T : CloudIdBasedEntity
				where S : CloudIdBasedEntity
			{
				// An Id of 0, or forcePost, gives a POST to the bare endpoint; otherwise the
				// request is a PUT to the endpoint plus Id. For example, Sessions with Id 42
				// becomes Sessions/42.
				var url = (staging ? _StagingUrl : _url) + subUrl + (((requestObject.Id == 0) | forcePost) ? "" : string.Format("/{0}", requestObject.Id));
				var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				httpWebRequest.ContentType = "application/json";
				httpWebRequest.Accept = "application/json";
				httpWebRequest.Method = ((requestObject.Id == 0) | forcePost) ? "POST" : "PUT";
				httpWebRequest.Timeout = _RequestTimeOut;
				// Default credentials go on the default proxy first; a proxy from the provider
				// then replaces that proxy object.
				var p = httpWebRequest.Proxy;
				if (p != null) p.Credentials = CredentialCache.DefaultCredentials;
				if (_proxyProvider != null)
				{
					httpWebRequest.Proxy = _proxyProvider();
				}
				var errorInfo = new ErrorInfo();



				try
				{
					#region Send Request

					var sessionJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(requestObject);

					using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
					{
						streamWriter.Write(sessionJSONData);
						streamWriter.Flush();
						streamWriter.Close();
					}

					#endregion

					#region Get Response

					// Any non-success status makes GetResponse throw a WebException, which is
					// handled below.
					var webResponse = httpWebRequest.GetResponse();
					var rs = new StreamReader(webResponse.GetResponseStream());
					var streamText = rs.ReadToEnd();
					try
					{
						var responseSession = Newtonsoft.Json.JsonConvert.DeserializeObject<S>(streamText);
						// Copies the user name from the sent session onto the reply; it does
						// nothing when either object is not a CloudSession.
						UpdateNameProperty(responseSession as CloudSession, requestObject as CloudSession);
						return new RequestResult<S>() { EntityResult = responseSession };
					}
					catch (Exception ex)
					{
						LogHelper.Error("Error during session submit", ex, true);
						// An unreadable reply body is reported as ConnectionError.
						return new RequestResult<S>() { ErrorList = new ErrorList(ErrorCodes.ConnectionError) };
					}
					#endregion
				}
				catch (WebException ex)
				{
					errorInfo.ExceptionMessage = ex.Message;
					errorInfo.StackTrace = ex.StackTrace.Split('\n');

					// Socket failures become ConnectionError. Name-resolution failures and closed
					// connections become ConnectionFailed, which UpdateSession treats as being
					// offline.
					if (ex.InnerException != null && ex.InnerException is System.Net.Sockets.SocketException)
					{
						return new RequestResult<S>() { ErrorList = new ErrorList(ErrorCodes.ConnectionError) };
					}

					if (ex.Status == WebExceptionStatus.NameResolutionFailure
						|| ex.Status == WebExceptionStatus.ProxyNameResolutionFailure
						|| ex.Status == WebExceptionStatus.ConnectionClosed
						)
					{
						LogHelper.Error("Error during session submit", ex, true);
						return new RequestResult<S>() { ErrorList = new ErrorList(ErrorCodes.ConnectionFailed) };
					}

					if (ex.Response is HttpWebResponse response)
					{
						var rs = new StreamReader(ex.Response.GetResponseStream());
						var streamText = rs.ReadToEnd();
						errorInfo.ResponseMessage = streamText;
						// A 422 body is a JSON error list and is passed through unchanged.
						if (response.StatusCode == (HttpStatusCode)422)
						{
							try
							{
								var errorList = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorList>(streamText);
								return new RequestResult<S>() { ErrorList = errorList };
							}
							catch (Exception err)
							{
								LogHelper.Error("Error Parsing Error List", err, true);
								errorInfo.ExceptionMessage = err.Message;
								errorInfo.StackTrace = err.StackTrace.Split('\n');
								return new RequestResult<S>() { ErrorList = new ErrorList("Unknown", string.Empty, errorInfo) };
							}

						}
						else if (response.StatusCode == HttpStatusCode.InternalServerError)
						{
							try
							{
								// A 500 body that mentions User Not Found or MaximumSystemsReached
								// is rewritten into an error list with that code; if both appear,
								// MaximumSystemsReached wins. Any other body must already be
								// error-list JSON, or its raw text is wrapped in the parse-failure
								// error.
								if (streamText.Trim().Contains("User Not Found"))
								{
									streamText = "{\"errors\":[{\"errorCode\":\"NotAuthorized\"}]}";
								}
								if (streamText.Trim().Contains("MaximumSystemsReached"))
								{
									streamText = "{\"errors\":[{\"errorCode\":\"MaximumSystemsReached\"}]}";
								}
								var errorList = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorList>(streamText);
								return new RequestResult<S>() { ErrorList = errorList };
							}
							catch (Exception err)
							{
								LogHelper.Error("Error Parsing Errorlist from Internal Server Error", err, true);
								return new RequestResult<S>() { ErrorList = new ErrorList("Error Parsing Errorlist from Internal Server Error - " + streamText + " - " + err.ToString()) };
							}

						}

					}

					// Other HTTP statuses and network errors fall through to the generic error
					// below.
					LogHelper.Error("Error during session submit", ex, true);

				}
				catch (Exception ex)
				{
					LogHelper.Error("Error during session submit", ex, true);
					errorInfo.ExceptionMessage = ex.Message;
					errorInfo.StackTrace = ex.StackTrace.Split('\n');
				}
				// Every path without an earlier return ends here, with errorInfo holding the
				// exception details gathered above.
				return new RequestResult<S>() { ErrorList = new ErrorList("Unexpected exit in SubmitRequest", "", errorInfo) };
			}

			private void UpdateNameProperty(CloudSession deserialized, CloudSession requestObject)
			{
				if (deserialized == null 
					|| requestObject == null)
				{ return; }
					deserialized.UserName = requestObject.UserName;				
			}
		}


	}

}
