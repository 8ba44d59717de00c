/*
 * Declares an institution autocomplete lookup that takes partial input and a result limit and
 * delivers an InstitutionCollection.
 */
using Reef;
using System;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.FacilitatorApi.Interfaces
{
	public interface ISearchRestApi
	{
		void RequestAutoComplete(String input, Int32 limit, NetworkRequestCallback<InstitutionCollection> callback);
	}
}
