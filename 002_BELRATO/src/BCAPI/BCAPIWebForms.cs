/*
 * Wraps form and form-field calls of a remote REST API. Each public method builds a BCAPIREST
 * request from a URL, an HTTP verb and the site, attaches a compact JSON payload where one is
 * needed, sends it with DoRequest, and returns the status. It also passes back a string through an
 * out parameter. When the status differs from default(Status), that string is the raw response
 * body; otherwise it is the response status description. CreateForm and AddField also pass back
 * the Location of the new resource, but only on OK or Created. The single shared instance holds no
 * mutable state, so calls need no ordering beyond supplying URLs such as those CreateForm and
 * AddField return.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Status = BCAPI.BCAPI.Status;

using Common;

namespace BCAPI
{              
    public class BCAPIWebForms
	{
        #region Singleton - instance
        /// <summary>
        /// Created once, eagerly, by the static initializer. Because the constructor is private,
        /// this is the only instance that can exist.
        /// </summary>
        private static readonly BCAPIWebForms sInstance = new BCAPIWebForms();

        // Singleton BCAPIWebForms class
        public static BCAPIWebForms instance
        {
            get
            {
                // Always hands back the same object. No locking is needed because the field is set
                // during type initialization.
                return sInstance;
            }
        }

        private BCAPIWebForms()
        {
        }
        #endregion

        #region Types
        /// <summary>
        /// GetFieldType compares against these exact strings with ==, so matching is
        /// case-sensitive. Any other value, including null, maps to type id 0 with an empty name.
        /// </summary>
        public const string FIELD_TYPE_INPUT = "input";
        public const string FIELD_TYPE_TEXTAREA = "textarea";
        public const string FIELD_TYPE_CHECKBOXGROUP = "checkboxgroup";
        public const string FIELD_TYPE_CHECKBOX = "checkbox";
        public const string FIELD_TYPE_RADIOGROUP = "radiogroup";
        #endregion

        #region Public methodss
        /// <summary>
        /// json : response json
        /// </summary>
        public BCAPI.Status ListForms(BCAPISite site, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(site.formsURL, BCAPIREST.Method.GET, site);
            bcREST.apiMethodName = "ListForms";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // A status equal to default(Status) is treated as having no usable status. The
            // description text is returned in place of the body.
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }
                        
            // Here json carries a plain status description rather than JSON, so callers should
            // check the status before parsing it.
            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <param name="sendAutoResponse">if true send autoresponser.  Sending auto response might cause style conflict</param>
        /// <param name="url">form rest url</param>
        /// <param name="json">response json</param>
        public BCAPI.Status CreateForm(BCAPISite site, string name, string workflowID, bool sendAutoResponse, out string url, out string json)
        {
            // Create new form request payload
            dynamic _jsonPayload = new JObject();
            // Assigning to the dynamic JObject creates properties with these exact keys. For
            // example, name "Contact", no autoresponder and workflow "12" gives
            // {"name":"Contact","sendAutoresponder":false,"workflowId":"12"}.
            _jsonPayload.name = name;
            _jsonPayload.sendAutoresponder = sendAutoResponse;
            _jsonPayload.workflowId = workflowID;
            // Formatting.None serializes the payload on one line without indentation.
            string _postData = _jsonPayload.ToString(Formatting.None);
                       
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(site.formsURL, BCAPIREST.Method.POST, site);
            // The payload must be set on the request before DoRequest sends it.
            bcREST.SetPayload(_postData);
            bcREST.apiMethodName = "CreateForm";

            // Send request
            url = string.Empty;
            // url was preset to empty, so every path that does not reach the Location assignment
            // leaves the caller with an empty string rather than null.
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                if (status == Status.STATUS_OK || status == Status.STATUS_CREATED)
                {
                    // On OK or Created, url takes the request result's location. Other non-default
                    // statuses still return the body in json but keep url empty.
                    url = requestResult.location;
                }
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
        }

        /// <param name="sendAutoResponse">if true send autoresponser.  Sending auto response might cause style conflict</param>
        public BCAPI.Status UpdateForm(BCAPISite site, string restURL, string name, string workflowID, bool sendAutoResponse, out string json)
        {
            // Create new form request payload
            dynamic _jsonPayload = new JObject();
            _jsonPayload.name = name;
            _jsonPayload.sendAutoresponder = sendAutoResponse;
            _jsonPayload.workflowId = workflowID;
            string _postData = _jsonPayload.ToString(Formatting.None);

            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.PUT, site);
            // UpdateForm sends the same three-property payload as CreateForm. It uses PUT against
            // the caller's form URL instead of POST against site.formsURL.
            bcREST.SetPayload(_postData);
            bcREST.apiMethodName = "UpdateForm";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <summary>
        /// isSystem : whether to list system field or not
        /// json : response json
        /// </summary>
        public BCAPI.Status ListFields(BCAPISite site, string formRestURL, bool isSystem, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(formRestURL + (isSystem ? "/fields/system" : "/fields/custom"), BCAPIREST.Method.GET, site);
            // The request URL is formRestURL plus "/fields/system" when isSystem is true, or
            // "/fields/custom" otherwise.
            bcREST.apiMethodName = "ListFields";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }
                                                
        /// <summary>
        /// optionJson {"optionId1" : name1, "optionId2" : name2, ...}
        /// url : Added Field url
        /// json : response json
        /// </summary>
        public BCAPI.Status AddField(BCAPISite site, string formRestURL, string fieldName, int order, string fieldType, string optionJson, string systemCMSID, out string url, out string json)
        {
            // A non-empty systemCMSID selects a system field. In that case fieldName, fieldType
            // and optionJson are ignored.
            bool _isSystem = !string.IsNullOrEmpty(systemCMSID);

            // Create new field request payload
            dynamic _jsonPayload = new JObject();
            // Both branches send order, and mandatory is fixed to false.
            _jsonPayload.order = order;
            _jsonPayload.mandatory = false;

            if (_isSystem)
            {
                dynamic _idJsonPayload = new JObject();
                _idJsonPayload.id = systemCMSID;

                // For a system field, type is a nested object holding only the id, such as
                // {"id":"<systemCMSID>"}.
                _jsonPayload.type = _idJsonPayload;
            }
            else
            {
                _jsonPayload.name = fieldName;
                // For a custom field, type is the {id, name} object built by GetFieldType from the
                // string field type.
                _jsonPayload.type = GetFieldType(fieldType);

                // Setup optionItems payload if there's any
                if (!string.IsNullOrEmpty(optionJson))
                {
                    // The option text is parsed into a JSON array and attached as optionItems.
                    // Text that is not valid JSON makes JToken.Parse throw, and that exception
                    // leaves the method before any request is sent.
                    JArray _optionItemsJsonPayload = JToken.Parse(optionJson).Value<JArray>();
                    _jsonPayload.optionItems = _optionItemsJsonPayload;
                }
            }
            // A custom input field named Email at order 2 serializes as
            // {"order":2,"mandatory":false,"name":"Email","type":{"id":1,"name":"String"}}.
            string _postData = _jsonPayload.ToString(Formatting.None);
                        
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(formRestURL + (_isSystem ? "/fields/system" : "/fields/custom"), BCAPIREST.Method.POST, site);
            // The URL suffix follows the same system/custom choice as the payload, so a system
            // field is posted to formRestURL/fields/system.
            bcREST.SetPayload(_postData);
            bcREST.apiMethodName = "AddField";

            // Send request
            url = string.Empty;
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                if (status == Status.STATUS_OK || status == Status.STATUS_CREATED)
                {
                    // The Location of the created field is passed back only for OK or Created. For
                    // any other status, url stays empty.
                    url = requestResult.location;
                }
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
        }

        /// <summary>
        /// fieldId Required for system field
        /// fieldName Required for custom field
        /// fieldType (input/textarea/checkbox/checkboxgroup/radiogroup)
        /// optionJson {"optionId1" : name1, "optionId2" : name2, ...}
        /// required is not sent, mandatory is always false
        /// </summary>
        public BCAPI.Status UpdateField(BCAPISite site, string restURL, string fieldId, string fieldName, bool required, int order, string fieldType, string optionJson, bool isSystem, out string json)
        {
            // Create new field request payload
            dynamic _jsonPayload = new JObject();
            _jsonPayload.order = order;
            _jsonPayload.mandatory = false; // Can't be other than false now.

            // isSystem comes from the caller here, whereas AddField derives it from whether the id
            // is empty. With isSystem true, fieldId is sent even if it is empty.
            if (isSystem)
            {
                dynamic _idJsonPayload = new JObject();
                _idJsonPayload.id = fieldId;

                _jsonPayload.type = _idJsonPayload;
            }
            else
            {
                _jsonPayload.name = fieldName;
                // The same type mapping as AddField, so an unknown fieldType sends
                // {"id":0,"name":""}.
                _jsonPayload.type = GetFieldType(fieldType);

                // Setup optionItem payload if there's any
                if (!string.IsNullOrEmpty(optionJson))
                {
                    JArray _optionItemsJsonPayload = JToken.Parse(optionJson).Value<JArray>();
                    _jsonPayload.optionItems = _optionItemsJsonPayload;
                }
            }
            string _postData = _jsonPayload.ToString(Formatting.None);

            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.PUT, site);
            // The body is PUT to the field's own URL, with no /fields suffix added.
            bcREST.SetPayload(_postData);
            bcREST.apiMethodName = "UpdateField";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <summary>
        /// restURL : formRestURL/fields/custom/{restURL / customFieldId}
        /// json : response json
        /// </summary>
        public BCAPI.Status DeleteField(BCAPISite site, string restURL, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.DELETE, site);
            // A DELETE with no payload. Any response body or status description still comes back
            // through json.
            bcREST.apiMethodName = "DeleteField";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <summary>
        /// restURL : formRestURL
        /// json : response json
        /// </summary>
        public BCAPI.Status GetFormInfo(BCAPISite site, string restURL, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.GET, site);
            // A plain GET of the form URL. The form's details arrive as the raw body in json.
            bcREST.apiMethodName = "GetFormInfo";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <summary>
        /// restURL : formRestURL
        /// json : response json
        /// </summary>

        public BCAPI.Status DeleteForm(BCAPISite site, string restURL, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.DELETE, site);
            // Same request shape as DeleteField, but aimed at a form URL.
            bcREST.apiMethodName = "DeleteForm";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }

        /// <summary>
        /// restURL : customFormFieldRestURL
        /// json : response json
        /// </summary>
        public BCAPI.Status GetCustomFormFieldInfo(BCAPISite site, string restURL, out string json)
        {
            // Init BCAPIREST
            BCAPIREST bcREST = new BCAPIREST(restURL, BCAPIREST.Method.GET, site);
            // A GET against a single custom field's URL, handled like GetFormInfo.
            bcREST.apiMethodName = "GetCustomFormFieldInfo";

            // Send request
            BCAPIREST.RequestResult requestResult = bcREST.DoRequest();
            Status status = requestResult.status;

            // return the actual response json
            if (status != default(Status))
            {
                json = requestResult.rawResponse;
                return status;
            }

            json = requestResult.responseStatusDescription;
            return status;
        }
        #endregion

        #region Private functions
        // Extract Unique ID from response url
        private string GetObjectIDFromURL(string url)
        {
            // Returns the text after the last slash. For example, ".../fields/custom/42" gives
            // "42". A URL with no slash is returned whole, a trailing slash gives an empty string,
            // and a null url throws on LastIndexOf.
            string _objectUID = url;

            int _lastSlashIndex = url.LastIndexOf("/");

            if (_lastSlashIndex >= 0)
            {
                _objectUID = url.Substring(_lastSlashIndex + 1);
            }

            return _objectUID;
        }

        // Convert string fieldType(input/textarea/checkbox/checkboxgroup/radiogroup) to json fieldType
        private JObject GetFieldType(string fieldType)
        {
            // These defaults remain when no branch matches, giving id 0 and an empty name.
            int typeID = 0;
            string name = string.Empty;
            dynamic _jsonPayload = new JObject();

            // Input field
            if (fieldType == FIELD_TYPE_INPUT)
            {
                typeID = 1;
                name = "String";
            }
            // Textarea
            else if (fieldType == FIELD_TYPE_TEXTAREA)
            {
                typeID = 9;
                name = "String_MultiLine";
            }
            // Checkbox
            else if (fieldType == FIELD_TYPE_CHECKBOX)
            {
                typeID = 3;
                name = "Boolean";
            }
            // Checkboxgroup
            else if (fieldType == FIELD_TYPE_CHECKBOXGROUP)
            {
                // Checkbox group and radio group share type id 6. Only the name distinguishes
                // them.
                typeID = 6;
                name = "Category_CheckBox";
            }
            // Radiogroup
            else if (fieldType == FIELD_TYPE_RADIOGROUP)
            {
                typeID = 6;
                name = "Category_Radio";
            }

            // Textarea, for example, produces {"id":9,"name":"String_MultiLine"}, which becomes
            // the type property of a custom field payload.
            _jsonPayload.id = typeID;
            _jsonPayload.name = name;

            return _jsonPayload;
        }
        #endregion
    }
}
