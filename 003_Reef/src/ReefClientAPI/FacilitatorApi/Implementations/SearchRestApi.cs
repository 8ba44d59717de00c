/*
 * Asks the search service for institution name suggestions by building a GET to its autocomplete
 * path and handing it, with no body, to the injected request service, typed for an
 * InstitutionCollection.
 */
using System;
using System.Net;
using Reef;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;

namespace ReefClientAPI.FacilitatorApi.Implementations
{
    public class SearchRestApi : ISearchRestApi
    {
        private IRestRequestService RestRequestService { get; set; }

        public SearchRestApi(IRestRequestService restRequestService)
        {
            this.RestRequestService = restRequestService;
        }

        public void RequestAutoComplete(String input, Int32 limit, NetworkRequestCallback<InstitutionCollection> callback)
        {
            // Null input is sent as empty text, and escaping keeps characters such as spaces or &
            // from breaking the query string.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_SEARCH_BASE() + "/institution/autocomplete?input=" + Uri.EscapeDataString(input ?? "") + "&limit=" + limit);
            request.Method = "GET";
            RestRequestService.HttpRequest<InstitutionCollection>(request, null, callback);
        }
    }
}
