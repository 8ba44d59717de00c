/*
 * Callback through which the request methods deliver a result, an Exception and a network-error
 * log payload.
 */
using Reef;
using System;

namespace ReefClientAPI.Services.Implementations
{
	public delegate void NetworkRequestCallback<T>(T obj, Exception error, IReefEventLogNetworkErrorPayload eventPayload);
}
