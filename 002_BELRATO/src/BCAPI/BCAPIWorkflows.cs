/*
 * Wraps the workflow endpoints of a REST API. Each public method optionally builds a compact JSON
 * body with a dynamic Newtonsoft JObject, sends it through a BCAPIREST request tagged with
 * apiMethodName, and returns the request's status. The response body, or the status description
 * when there was no response, comes back through an out string. Creating a workflow or step yields
 * a location URL, which is the workflowURL that the update, step, list and delete calls expect, so
 * creation must come first. The class keeps no mutable state and is reached through one shared
 * instance.
 */
using System;
using System.Web;

/* Use the latest Newtonsoft.Json.dll, available From  http://json.codeplex.com
 * PM> Install-Package Newtonsoft.Json
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


namespace BCAPI
{
    public class BCAPIWorkflows
    {
        /// <summary>
        /// The only way to get the class, since the constructor is private; the static readonly
        /// field behind it is initialised once by the runtime before first use.
        /// </summary>
        public static BCAPIWorkflows instance
        {
            get
            {
                return sInstance;
            }
        }

        private static readonly BCAPIWorkflows sInstance = new BCAPIWorkflows();

        private BCAPIWorkflows()
        {
        }

        /// <summary>
        /// POSTs to site.workflowsURL. Only on STATUS_OK or STATUS_CREATED does url receive
        /// result.location, the address of the new workflow; any other outcome leaves it empty.
        /// </summary>
        public BCAPI.Status CreateWorkflow(BCAPISite site, string name, out string url , out string json)
        {
            dynamic payloadData = new JObject();;
            payloadData.name = name;
            // Sent as the JSON string "false", not a JSON boolean, because a C# string is
            // assigned.
            payloadData.orders = "false";

            // Formatting.None gives single-line JSON, e.g. name "Leads" becomes
            // {"name":"Leads","orders":"false"}.
            string payload = payloadData.ToString( Formatting.None ) as string;

            BCAPIREST restRequestPayload = new BCAPIREST(site.workflowsURL, BCAPIREST.Method.POST, site);
            restRequestPayload.SetPayload( payload );
            restRequestPayload.apiMethodName = "CreateWorkflow";

            // Assigned before the request so the out parameter has a value on every path,
            // including failed and no-response results.
            url = string.Empty;

            BCAPIREST.RequestResult result = restRequestPayload.DoRequest();
            BCAPI.Status status = result.status; 

            // Any status except no response means the server answered, so its raw body is returned
            // even for error statuses.
            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;

                if (status == BCAPI.Status.STATUS_OK || status == BCAPI.Status.STATUS_CREATED)
                {
                    url = result.location;
                }    
            }
            else
            {
                // error message
                json = result.responseStatusDescription;
            }

            return status;
        }

        /// <summary>
        /// PUTs the same body shape as CreateWorkflow directly to workflowURL, normally the
        /// location returned by CreateWorkflow.
        /// </summary>
        public BCAPI.Status UpdateWorkflow(BCAPISite site, string workflowID, string workflowURL, string name, out string json)
        {
            dynamic payloadData = new JObject();;
            payloadData.name = name;
            payloadData.orders = "false";

            string payload = payloadData.ToString( Formatting.None ) as string;

            BCAPIREST restRequestPayload = new BCAPIREST(workflowURL, BCAPIREST.Method.PUT, site);
            restRequestPayload.SetPayload( payload );
            restRequestPayload.apiMethodName = "UpdateWorkflow";

            BCAPIREST.RequestResult result = restRequestPayload.DoRequest();
            BCAPI.Status status = result.status;

            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;
                return status;
            }
            else
            {
                // error message
                json = result.responseStatusDescription;
                return status;
            }
        }

        /// <summary>
        /// Appends "/steps" to workflowURL, e.g. ".../workflows/12" becomes
        /// ".../workflows/12/steps". On STATUS_OK or STATUS_CREATED, url receives the new step's
        /// location.
        /// </summary>
        public BCAPI.Status AddEmailStepToWorkflow(BCAPISite site, string workflowURL, string stepName, string workflowEmail, out string url, out string json)
        {
            dynamic payloadData = new JObject();;
            payloadData.name = stepName;
            payloadData.sendToExternalParty = "true";
            // The email text is passed through exactly as given, as one JSON string.
            payloadData.externalPartyEmails = workflowEmail;

            string payload = payloadData.ToString( Formatting.None ) as string;

            BCAPIREST restRequestPayload = new BCAPIREST(workflowURL + "/steps", BCAPIREST.Method.POST, site);
            restRequestPayload.SetPayload( payload );
            restRequestPayload.apiMethodName = "AddEmailStepToWorkflow";

            url = string.Empty;

            BCAPIREST.RequestResult result = restRequestPayload.DoRequest();
            BCAPI.Status status = result.status; 


            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;

                if (status == BCAPI.Status.STATUS_OK || status == BCAPI.Status.STATUS_CREATED)
                {
                    url = result.location;
                }    
            }
            else
            {
                // error message
                json = result.responseStatusDescription;
            }

            return status;
        }


        /// <summary>
        /// PUTs to workflowURL itself with no "/steps" suffix, and the body's id field is taken
        /// from workflowID.
        /// </summary>
        public BCAPI.Status UpdateEmailStep(BCAPISite site, string workflowID, string workflowURL, string stepName, string workflowEmail, out string json)
        {
            dynamic payloadData = new JObject();;
            payloadData.id = workflowID;
            payloadData.name = stepName;
            payloadData.notificationMethod = 1;
            // JSON boolean false, while sendToExternalParty below is the JSON string "true"; the
            // two fields are typed differently in the payload.
            payloadData.sendWorkflowNotificationToCustomer = false;            
            payloadData.sendToExternalParty = "true";
            payloadData.externalPartyEmails = workflowEmail;

            string payload = payloadData.ToString( Formatting.None ) as string;

            BCAPIREST restRequestPayload = new BCAPIREST(workflowURL, BCAPIREST.Method.PUT, site);
            restRequestPayload.SetPayload( payload );
            restRequestPayload.apiMethodName = "UpdateEmailStep";

            BCAPIREST.RequestResult result = restRequestPayload.DoRequest();
            BCAPI.Status status = result.status;

            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;
                return status;
            }
            else
            {
                // error message
                json = result.responseStatusDescription;
                return status;
            }
        }



        /// <summary>
        /// A GET with no payload on workflowURL + "/steps". json carries the raw listing for the
        /// caller to parse.
        /// </summary>
        public BCAPI.Status ListSteps(BCAPISite site, string workflowURL, out string json)
        {
            BCAPIREST restRequest = new BCAPIREST(workflowURL + "/steps", BCAPIREST.Method.GET, site);
            restRequest.apiMethodName = "ListSteps";

            BCAPIREST.RequestResult result = restRequest.DoRequest();

            BCAPI.Status status = result.status;

            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;

                return status;
            }
            else
            {
                // error message
                json = result.responseStatusDescription;

                return status;
            }        
        }


        public BCAPI.Status GetWorkflow(BCAPISite site, string workflowID, out string json)
        {
            // Built from the site base URL and the id, e.g. ".../workflows" with id "12" gives
            // ".../workflows/12"; no slash handling is done, so a trailing slash on workflowsURL
            // would double it.
            BCAPIREST restRequest = new BCAPIREST(site.workflowsURL + "/" + workflowID, BCAPIREST.Method.GET, site);
            restRequest.apiMethodName = "GetWorkflow";

            BCAPIREST.RequestResult result = restRequest.DoRequest();

            BCAPI.Status status = result.status;

            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;

                return status;
            }
            else
            {
                // error message
                json = result.responseStatusDescription;

                return status;
            }        
        }


        public BCAPI.Status DeleteWorkflow(BCAPISite site, string workflowURL, out string json)
        {
            // DELETE with no payload; the status alone tells whether removal succeeded, with json
            // holding any body.
            BCAPIREST restRequest = new BCAPIREST(workflowURL, BCAPIREST.Method.DELETE, site);
            restRequest.apiMethodName = "DeleteWorkflow";

            BCAPIREST.RequestResult result = restRequest.DoRequest();

            BCAPI.Status status = result.status;

            if (status != BCAPI.Status.STATUS_NO_RESPONSE)
            {
                json = result.rawResponse;

                return status;
            }
            else
            {
                // error message
                json = result.responseStatusDescription;

                return status;
            }        
        }

        /// <summary>
        /// Returns the text after the last '/', e.g. ".../workflows/12" gives "12"; a URL without
        /// '/' is returned whole, a trailing '/' gives an empty string, and a null url throws on
        /// LastIndexOf.
        /// </summary>
        private string GetObjectIDFromURL(string url)
        {
            string id = url;
            int lastIndex = url.LastIndexOf("/");
            if (lastIndex >= 0)
            {  
                id = url.Substring( lastIndex+1 );
            }

            return id;
        }
    }
}
