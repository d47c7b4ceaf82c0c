using System.Linq;
using System.Threading.Tasks;

using Common.Actionscript;
using AS.flash.utils;

namespace BCAPI
{
    /// <summary>
    /// This class wraps the most commonly-used BCAPI actionscript (AS) methods]
    /// </summary>
	public static class BCAPIASShim
	{
        public static bool IsSignedIn()
        {
            return BCAPI.instance.isSignedIn;
        }

        public static bool UseCredentials()
		{
			return !BCAPILogin.instance.useToken;
		}

		//	returns the sign in username
		public static string Username()
		{
			return BCAPILogin.instance.username;
		}

        //  Signs in using credentials
        public static void SignIn(Obj completeFunc, string username, string password)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.SignIn(callback.StatusSubStatusCallback,
                                  username,
                                  password);

        }

        //  signs out and clears the token
        public static void SignOut(Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.SignOut(callback.StatusCallback);
        }

        //  signs into the given site
        public static void SignInToSite(string siteID, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.SignInToSite(callback.StatusCallback,
                                        siteID,
                                        (TaskScheduler)null);
        }

        //  uploads a text file using the BCAPI queue functions
        public static void UploadTextFile(string siteID, string path, string content, int timeout, int retryCount, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UploadTextFile(   siteID, 
                                                path, 
                                                content, 
                                                timeout, 
                                                retryCount, 
                                                callback.StatusByteArrayCallback );
        }

        //  uploads a binary file using the BCAPI queue functions
        public static void UploadBinaryFile(string siteID, string path, Obj bytesAtom, int timeout, int retryCount, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);

            byte[] data = null;
            using (ByteArray ba = new ByteArray(bytesAtom))
            data = ba.data;
            Atom.DumpLocker();

            BCAPI.instance.UploadBinaryFile(siteID, 
                                            path, 
                                            data, 
                                            timeout, 
                                            retryCount, 
                                            callback.StatusByteArrayCallback);
        }

        //  retrieves a file from storage on the specified site
        public static void GetFile(string siteID, string path, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetFile(siteID, path, callback.StatusSubstatusByteArrayCallback, null);
        }

        //  retrieves a file from the specified path, which must begin with the site storage prefix
        public static void GetFileFromStoragePath(string siteID, string path, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetFileFromStoragePath(siteID, path, callback.StatusByteArrayCallback, null);
        }

        //  gets file or folder information, result in the form of a FileStorageDirectory object
        public static void GetFileInfo(string siteID, string path, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetFileInfo(siteID, path, callback.StatusByteArrayCallback);
        }

        //  deletes a file or folder
        public static void DeleteFileOrFolder(string siteID, string path, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.DeleteFileOrFolder(siteID, path, callback.StatusCallback);
        }

        //  simplified function that only sets up the suggested Tablet and Phone URL redirects
        public static void UpdateDeviceBCRedirects(  string siteID, 
                                                        string phoneRedirectFolder,
                                                        string tabletRedirectFolder,
                                                        Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UpdateDeviceBCRedirects( siteID, 
                                                    phoneRedirectFolder, 
                                                    tabletRedirectFolder, 
                                                    callback.StatusCallback);
        }

        //  gets information about the specified workflow on the associated account
        public static void GetWorkflow(string siteID, string workflowID, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetWorkflow(siteID, workflowID, callback.StatusByteArrayCallback);
        }

        //  creates a workflow on the given account
        public static void CreateWorkflow(string siteID, string name, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.CreateWorkflow(siteID, name, callback.StatusStringByteArrayCallback);
        }

        //  updates a workflow on the given account
        public static void UpdateWorkflow(string siteID, string workflowID, string workflowURL, string name, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UpdateWorkflow(siteID, workflowID, workflowURL, name, callback.StatusByteArrayCallback);
        }

        //  creates an email step within the given workflow
        public static void AddEmailStepToWorkflow(string siteID, string workflowURL, string stepName, string workflowEmail, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.AddEmailStepToWorkflow(siteID, workflowURL, stepName, workflowEmail, callback.StatusStringByteArrayCallback);
        }

        //  updates an email step with the given workflow
        public static void UpdateEmailStep(string siteID, string workflowID, string workflowURL, string stepName, string workflowEmail, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UpdateEmailStep(siteID, workflowID, workflowURL, stepName, workflowEmail, callback.StatusByteArrayCallback);
        }

        //  gets a list of the steps within the given workflow
        public static void ListSteps(string siteID, string workflowURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.ListSteps(siteID, workflowURL, callback.StatusByteArrayCallback);
        }

        //  deletes the specified workflow
        public static void DeleteWorkflow(string siteID, string workflowURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.DeleteWorkflow(siteID, workflowURL, callback.StatusByteArrayCallback);
        }

        //  gets a list of forms associated with the account
        public static void ListForms(string siteID, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.ListForms(siteID, callback.StatusByteArrayCallback);
        }

        //  creates a new form
        public static void CreateForm(string siteID, string name, string workflowID, bool sendAutoResponse, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.CreateForm(siteID, name, workflowID, sendAutoResponse, callback.StatusStringByteArrayCallback);
        }

        // Updates the details of an existing form
        public static void UpdateForm(string siteID, string restURL, string name, string workflowID, bool sendAutoResponse, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UpdateForm(siteID, restURL, name, workflowID, sendAutoResponse, callback.StatusByteArrayCallback);
        }

        //	gets a list of fields associated with the given form
        public static void ListFields(string siteID, string formRestURL, bool isSystem, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.ListFields(siteID, formRestURL, isSystem, callback.StatusByteArrayCallback);
        }

        //	adds a field to the given form
        public static void AddField(string siteID, string restURL, string fieldName, int order, string fieldType, string optionJson, string systemCMSID, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.AddField(siteID, restURL, fieldName, order, fieldType, optionJson, systemCMSID, callback.StatusStringByteArrayCallback);
        }

        //	updates the given field
        public static void UpdateField(string siteID, string restURL, string fieldId, string fieldName, bool required, int order, string fieldType, string optionJson, bool isSystem, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.UpdateField(siteID, restURL, fieldId, fieldName, required, order, fieldType, optionJson, isSystem, callback.StatusByteArrayCallback);
        }

        //  deletes the given field
        public static void DeleteField(string siteID, string restURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.DeleteField(siteID, restURL, callback.StatusByteArrayCallback);
        }

        //  gets information about the given form
        public static void GetFormInfo(string siteID, string restURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetFormInfo(siteID, restURL, callback.StatusByteArrayCallback);
        }

        //  deletes the given form
        public static void DeleteForm(string siteID, string restURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.DeleteForm(siteID, restURL, callback.StatusByteArrayCallback);
        }

        //  gets a list of fields from the Web Form plugin
        public static void GetCustomFormFieldInfo(string siteID, string restURL, Obj completeFunc)
        {
            ASCallBackWrapper callback = new ASCallBackWrapper(completeFunc);
            BCAPI.instance.GetCustomFormFieldInfo(siteID, restURL, callback.StatusByteArrayCallback);
        }
	}
}
