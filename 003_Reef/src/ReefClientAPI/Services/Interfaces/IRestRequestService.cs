/*
 * Declares how prepared HttpWebRequests are sent: generic requests with an optional body that
 * deliver a T, and a byte download with progress reporting.
 */
using System;
using System.Net;

using ReefClientAPI.Services.Implementations;
using Reef;

namespace ReefClientAPI.Services.Interfaces
{
	public interface IRestRequestService
	{
		void HttpRequest<T>(HttpWebRequest req, object requestBody, NetworkRequestCallback<T> callback);
		/// <summary>
		/// This overload adds a flag that selects whether the default timeout applies.
		/// </summary>
		void HttpRequest<T>(HttpWebRequest req, Boolean useDefaultTimeout, object requestBody, NetworkRequestCallback<T> callback);

		HttpWebRequest HttpProgressRequest(HttpWebRequest req, Byte[] body, Action<Int64, Int64> progressCallback, NetworkRequestCallback<Byte[]> callback);
		/// <summary>
		/// Compares an MD5 string supplied by the server with the received bytes.
		/// </summary>
		Boolean VerifyMD5(String serverMd5, Byte[] response);
	}
}
