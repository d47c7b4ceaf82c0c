/*
 * Wraps the outcome of REST calls in result objects that carry an HTTP status, a sub-status, a
 * data contract holding a numeric code, an error string and the call URL. BCRESTAPIResult holds
 * the shared logic: when a call did not succeed and no sub-status was given, its constructor takes
 * the sub-status from the contract's code, and it sets ok from the status and the error string.
 * Each subclass passes its arguments straight to that constructor and then stores the payload of
 * one kind of call, such as a list, a new object, a user, form details or a workflow. Most
 * payloads have private setters, so callers can read them but not replace them after construction.
 * BCFileAPIResult stands apart from that hierarchy and is built only through its Fail and Success
 * factories.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Status = BCAPI.BCAPI.Status;

namespace BCAPI
{
    public class BCAPIContract
    {
        /// <summary>
        /// Data contract named RESTData whose code member carries a numeric code from the response
        /// body; code is not required, so a body without it leaves code at 0.
        /// </summary>
        [DataContract(Name = "RESTData")]
        public class Contract
        {
            [DataMember(IsRequired = false)]
            public int code { get; set; }
        }
    }

    // API calls related to users

    public class BCAPIUserMethods
    {
        public Task<VectorOfUsersAPIResult> GetUserList(BCAPISite site)
        {
            Task<VectorOfUsersAPIResult> ootth = Task.FromResult<VectorOfUsersAPIResult>(new VectorOfUsersAPIResult(Status.STATUS_UNAUTHORIZED, null));
            return ootth;
        }

        private const string URL_USERS_GENERAL_DETAILS_PATH = "/api/v1/admin/users/{0}";

        public Task<GetUserAPIResult> GetUserGeneralDetails(string userID = "current")
        {
            Task<GetUserAPIResult> ootth = Task.FromResult<GetUserAPIResult>(new GetUserAPIResult(Status.STATUS_UNAUTHORIZED, null));
            return ootth;
        }

        public Task<GetUserAPIResult> PopulateUserDetails(BCAPIUser user, BCAPISite site)
        {
            Task<GetUserAPIResult> ootth = Task.FromResult<GetUserAPIResult>(new GetUserAPIResult(Status.STATUS_UNAUTHORIZED, null));
            return ootth;
        }
    }

    public class BCAPIUser : BCRESTObject
    {
        public BCAPIUser()
            : base()
        {
        }
        public string firstName { get; set; }
        public string lastName { get; set; }
    }

    // for files

    public class BCFileAPIResult
    {
        /// <summary>
        /// The constructor is private, so Fail and Success are the only ways to build this result.
        /// The response status is cast by numeric value, so a 404 response becomes the Status whose
        /// value is 404. With no response, httpStatus keeps its default of (Status)0, and with no
        /// exception errorString stays null.
        /// </summary>
        private BCFileAPIResult(BCAPIContract.Contract data, HttpWebResponse response, WebException exception)
        {
            this.data = data;
            if (response != null)
            {
                httpStatus = (Status)response.StatusCode;
            }
            if (exception != null)
            {
                errorString = exception.Message;
            }
        }

        public bool ok { get; set; }
        public Status httpStatus { get; set; }
        public BCAPIContract.Contract data { get; set; }
        public string errorString { get; set; }

        /// <summary>
        /// Data is always null here, and either argument may be null; a WebException that carries a
        /// response can supply both.
        /// </summary>
        public static BCFileAPIResult Fail(HttpWebResponse response, WebException exception)
        {
            return new BCFileAPIResult(null, response, exception);
        }

        /// <summary>
        /// Neither a response nor an exception is passed, so httpStatus stays at its default and
        /// errorString stays null.
        /// </summary>
        public static BCFileAPIResult Success(BCAPIContract.Contract data)
        {
            return new BCFileAPIResult(data, null, null);
        }
    }

    // base classes for API responses

    public class BCRESTAPIResult
    {
        /// <summary>
        /// Marker that dataCenter searches for in apiURL to find where the data-centre label of the
        /// host name begins.
        /// </summary>
        private const string API_PREFIX = "//api-";
        /// <summary>
        /// The fallback applies only when the status is neither STATUS_OK nor STATUS_CREATED, no
        /// sub-status was given ((Status)0) and data is present. For example, status 400 with
        /// subStatus 0 and data.code 1234 stores a subStatus of (Status)1234, while status 200
        /// keeps whatever subStatus was passed in.
        /// </summary>
        public BCRESTAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString)
        {
            httpStatus = status;
            this.data = data;
            if (status != Status.STATUS_OK && status != Status.STATUS_CREATED && subStatus == (Status)0 && data != null)
            {
                subStatus = (Status)data.code;
            }
            this.subStatus = subStatus;
            this.errorString = errorString;
            // Ok is true only for STATUS_OK together with a null or empty errorString; any other
            // status gives false.
            ok = ((status == Status.STATUS_OK) && string.IsNullOrEmpty(errorString));
        }
        public bool ok { get; set; }
        public Status httpStatus { get; set; }
        public Status subStatus { get; set; }
        public BCAPIContract.Contract data { get; set; }
        public string errorString { get; set; }
        /// <summary>
        /// No constructor sets apiCallStack or apiURL, so they stay null until a caller assigns
        /// them after building the result.
        /// </summary>
        public string apiCallStack { get; set; }
        public string apiURL { get; set; }

        /// <summary>
        /// Returns the text between the prefix and the next dot. For an apiURL containing
        /// //api-ab1.host it returns ab1. It returns "" when apiURL is empty, lacks the prefix or
        /// has no later dot, and also when a dot directly follows the prefix.
        /// </summary>
        public string dataCenter {
            get {
                string dc = "";
                if (!string.IsNullOrEmpty(apiURL)) {
                    int dcIndex = apiURL.IndexOf(BCRESTAPIResult.API_PREFIX);
                    if (dcIndex >= 0) {
                        dcIndex += BCRESTAPIResult.API_PREFIX.Length;
                        int dcEndIndex = apiURL.IndexOf('.', dcIndex);
                        if (dcEndIndex > 0) {
                            dc = apiURL.Substring(dcIndex, dcEndIndex - dcIndex);
                        }
                    }
                }
                return dc;
            }
        }

        /// <summary>
        /// Data is null, so subStatus is stored exactly as passed. Ok becomes true only for
        /// STATUS_OK with no error string.
        /// </summary>
        public static BCRESTAPIResult Fail(Status status, Status subStatus, string errorString = null)
        {
            return new BCRESTAPIResult(status, subStatus, null, errorString);
        }
    }

    public class VectorOfUsersAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// The sub-status is fixed at STATUS_NO_RESPONSE, and data and errorString are null, so the
        /// code fallback never runs and ok depends only on the status.
        /// </summary>
        public VectorOfUsersAPIResult(Status status, List<BCAPIUser> vector)
            : base(status, Status.STATUS_NO_RESPONSE, null, null)
        {
            this.vector = vector;
        }
        public List<BCAPIUser> vector { get; private set; }
    }

    public class VectorOfObjectsAPIResult : BCRESTAPIResult
    {
        public VectorOfObjectsAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, List<BCRESTObject> vector)
            : base(status, subStatus, data, errorString)
        {
            this.vector = vector;
        }
        public List<BCRESTObject> vector { get; private set; }
    }

    public class NewObjectAPIResult : BCRESTAPIResult
    {
        public NewObjectAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, BCRESTObject newObject)
            : base(status, subStatus, data, errorString)
        {
            this.newObject = newObject;
        }
        public BCRESTObject newObject { get; private set; }
    }

    public class GetUserAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// Uses the same fixed arguments as the user-list result, so ok reflects only the status
        /// and subStatus is always STATUS_NO_RESPONSE.
        /// </summary>
        public GetUserAPIResult(Status status, BCAPIUser user)
            : base(status, Status.STATUS_NO_RESPONSE, null, null)
        {
            this.user = user;
        }
        public BCAPIUser user { get; private set; }
    }

    // dedicated classes for different result types

    // files

    public class GetFileInfoAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// The constructor leaves type, name, size and timeStamp unset. They have public setters
        /// and are filled in after construction, unlike the private-set payloads of the other
        /// results.
        /// </summary>
        public GetFileInfoAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString)
            : base(status, subStatus, data, errorString)
        {
        }

        public string type { get; set; }
        public string name { get; set; }
        public uint size { get; set; }
        public string timeStamp { get; set; }
	}

    // forms

    public class FormInfoAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// Only the status arguments are required; name and workflowCMSID default to null, and
        /// sendAutoResponse and hasSubmissions default to false.
        /// </summary>
        public FormInfoAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, string name = null, bool sendAutoResponse = false, string workflowCMSID = null, bool hasSubmissions = false)
            : base(status, subStatus, data, errorString)
        {
            this.name = name;
            this.sendAutoResponse = sendAutoResponse;
            this.workflowCMSID = workflowCMSID;
            this.hasSubmissions = hasSubmissions;
        }
        public string name { get; private set; }
        public bool sendAutoResponse { get; private set; }
        public string workflowCMSID { get; private set; }
        public bool hasSubmissions { get; private set; }
    }

    public class VectorOfFormObjectsAPIResult : BCRESTAPIResult
    {
        public VectorOfFormObjectsAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, List<BCFormRESTObject> vector)
            : base(status, subStatus, data, errorString)
        {
            this.vector = vector;
        }
        public List<BCFormRESTObject> vector { get; private set; }
    }

    public class NewFormObjectAPIResult : BCRESTAPIResult
    {
        public NewFormObjectAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, BCFormRESTObject newObject)
            : base(status, subStatus, data, errorString)
        {
            this.newObject = newObject;
        }
        public BCFormRESTObject newObject { get; private set; }
    }

    // form fields

    public class FormFieldRESTObject : BCRESTObject
    {
    }

    public class FormFieldInfoAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// HasCRMData is the only payload and must always be supplied, because it has no default.
        /// </summary>
        public FormFieldInfoAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, bool hasCRMData)
            : base(status, subStatus, data, errorString)
        {
            this.hasCRMData = hasCRMData;
        }

        public bool hasCRMData { get; private set; }
    }

    public class VectorOfFormFieldObjectsAPIResult : BCRESTAPIResult
    {
        public VectorOfFormFieldObjectsAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, List<FormFieldRESTObject> vector)
            : base(status, subStatus, data, errorString)
        {
            this.vector = vector;
        }
        public List<FormFieldRESTObject> vector { get; private set; }
    }

    // workflow steps

    public class BCWorkflowStepRESTObject : BCRESTObject
    {
        /// <summary>
        /// Element type of the list that VectorOfWorkflowStepObjectsAPIResult carries.
        /// </summary>
        public BCWorkflowStepRESTObject()
            : base()
        {
        }
    }

    public class VectorOfWorkflowStepObjectsAPIResult : BCRESTAPIResult
    {
        public VectorOfWorkflowStepObjectsAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, List<BCWorkflowStepRESTObject> vector)
            : base(status, subStatus, data, errorString)
        {
            this.vector = vector;
        }
        public List<BCWorkflowStepRESTObject> vector { get; private set; }
    }

    public class GetWorkflowAPIResult : BCRESTAPIResult
    {
        /// <summary>
        /// The workflow is typed as the base BCRESTObject, so callers that need a more specific
        /// type must cast it.
        /// </summary>
        public GetWorkflowAPIResult(Status status, Status subStatus, BCAPIContract.Contract data, string errorString, BCRESTObject bcWorkflow)
            : base(status, subStatus, data, errorString)
        {
            this.bcWorkflow = bcWorkflow;
        }
        public BCRESTObject bcWorkflow { get; private set; }
    }

    public class BCFileRESTObject : BCRESTObject
    {
        public BCFileRESTObject()
            : base()
        {
        }
    }

    /// <summary>
    /// Element type of VectorOfFormObjectsAPIResult and the payload type of NewFormObjectAPIResult.
    /// </summary>
    public class BCFormRESTObject : BCRESTObject
    {
        public BCFormRESTObject()
            : base()
        {
        }
    }
}
