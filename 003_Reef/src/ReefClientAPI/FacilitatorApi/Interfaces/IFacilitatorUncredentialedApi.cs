/*
 * Declares facilitator calls for version checks, login, account creation, password reset and file
 * download; Login and CreateAccount deliver a Credentials object to their callback.
 */
using System;
using Reef;
using System.Net;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.FacilitatorApi.Interfaces
{
	public interface IFacilitatorUncredentialedApi
	{
		void RequestUpdateInfo(String currentVersion, NetworkRequestCallback<ReefVersionInfo> callback);
		void Login(String email, String password, NetworkRequestCallback<Credentials> callback);
		void CreateAccount(String firstName, String lastName, String email, String password, String instructorRemote, String institutionId, NetworkRequestCallback<Credentials> callback);
		void ResetPassword(String email, NetworkRequestCallback<object> callback);
		/// <summary>
		/// This is the only method here that returns something, an HttpWebRequest, in addition to
		/// its progress and byte callbacks.
		/// </summary>
		HttpWebRequest DownloadFile(String downloadUrl, Action<Int64, Int64> progressCallback, NetworkRequestCallback<byte[]> callback);
	}
}
