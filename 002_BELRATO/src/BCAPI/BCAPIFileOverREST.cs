/*
 * Maps storage paths of a site to REST URLs under site.storageURL and uploads, downloads, lists,
 * inspects or deletes files there. Each public method builds a BCAPIREST request for that URL plus
 * a query flag, marks it to retry on auth failure, sends it and returns the status. On success the
 * out value carries the response body. On failure it carries the response status description, so
 * callers must check the status before treating it as data.
 */
using System;
using System.Web;
using System.Text;

namespace BCAPI
{
	/**
	 * Class that does storage file operations via the REST API
	 */
	internal class BCAPIFileOverREST
	{
		/// <summary>
		/// Created eagerly by the static initializer, so the getter only returns it.
		/// </summary>
		private static readonly BCAPIFileOverREST sInstance = new BCAPIFileOverREST(); // Singleton instance

		public static BCAPIFileOverREST instance
		{
			get
			{
				return sInstance;
			}
		}

		private BCAPIFileOverREST()
		{
		}

		/// <summary>
		/// Joins the base URL and path with exactly one slash between them and URL-path-encodes the
		/// path.
		/// </summary>
		private string StorageURL(BCAPISite site, string path)
		{
			// A null or empty path returns the site's storage URL unchanged.
			string url = site.storageURL;if (String.IsNullOrEmpty(path)){return url;}

		    // strip off trailing slash if there is one
			if (path != null && path.Length > 1 && path.Substring(path.Length - 1) == "/")
			{
				// The Length > 1 test keeps a lone "/" intact, so it still reaches the
				// leading-slash check below.
				path = path.Substring(0, path.Length - 1);
			}
	
			// append to url
			bool needsSlash = true;
			
			// Path has at least one character at this point.
			if ( path.Substring(0,1) == "/" )
			{
				needsSlash = false;
			}

			// Example: base "S/" with path "/a/b/" gives "/a/b", then drops the base's slash,
			// giving "S/a/b". Base "S" with path "a" gives "S/a".
			if ( url.Substring(url.Length - 1) == "/")
			{
				if ( !needsSlash )
				{
					url = url.Substring(0, url.Length-1);
				}
				else
				{
					needsSlash = false;
				}
			}
			// UrlPathEncode escapes characters such as spaces but leaves "/" separators as they
			// are.
			return url + (needsSlash ? "/" : "") + HttpUtility.UrlPathEncode(path);
		}

		/**
		 * Uploads a file to the REST API
		 */
		public BCAPI.Status UploadTextFile(BCAPISite site, 
                                                    string path, 
                                                    string content, 
                                                    int timeout, 
                                                    int retryCount,
                                                    out string json)
		{
			// The "?type=file" query is added to the mapped storage URL on every text upload.
			BCAPIREST restFileUploader = new BCAPIREST(this.StorageURL(site, path) + "?type=file", BCAPIREST.Method.PUT, site);
			restFileUploader.SetRetryOnAuthFailure();
			// A timeout or retry count of zero leaves the request's defaults in place.
			if(timeout != 0)
			{
                restFileUploader.SetTimeout(timeout);
			}
			if(retryCount != 0)
			{
                restFileUploader.SetRetryCount(retryCount);
			}

			restFileUploader.SetContentType("application/octet-stream");
			// This is the string payload. UploadBinaryFile is the same flow with a byte array.
			restFileUploader.SetPayload(content);
			restFileUploader.apiMethodName = "UploadTextFile";

            BCAPIREST.RequestResult requestResult = restFileUploader.DoRequest();
            BCAPI.Status status = requestResult.status;

            if(status == BCAPI.Status.STATUS_OK)
            {
                json = requestResult.rawResponse;
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
		}

		/**
		 * Uploads a binary file to the REST API
		 */
        public BCAPI.Status UploadBinaryFile(BCAPISite site, 
                                                        string path, 
                                                        byte[] content, 
                                                        int timeout, 
                                                        int retryCount,
                                                        out string json)
		{
			// Same request shape as UploadTextFile, differing only in the byte[] payload and the
			// apiMethodName.
			BCAPIREST restFileUploader = new BCAPIREST(this.StorageURL(site, path) + "?type=file", BCAPIREST.Method.PUT, site);
			restFileUploader.SetRetryOnAuthFailure();
			if ( timeout != 0)
			{
                restFileUploader.SetTimeout(timeout);
            }
			if (retryCount != 0)
			{
                restFileUploader.SetRetryCount(retryCount);
			}

			restFileUploader.SetContentType("application/octet-stream");
			restFileUploader.SetPayload(content);
			restFileUploader.apiMethodName = "UploadBinaryFile";

            BCAPIREST.RequestResult requestResult = restFileUploader.DoRequest();
            BCAPI.Status status = requestResult.status;

            if(status == BCAPI.Status.STATUS_OK)
            {
                json = requestResult.rawResponse;
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
		}

        /**
		 * Gets a file for the specified path exactly as it is stored on BC
		 */
        public BCAPI.BCAPIStatus GetFile(BCAPISite site, string path, out byte[] data)
        {
            string url = this.StorageURL(site, path);
            // Maps the storage path to a URL, then delegates. GetFileFromStoragePath takes an
            // already-built URL as it is.
            return GetFileFromStoragePath(site, url, out data);
        }

        /**
		 * Gets a file for the storage specified exactly as it is stored on BC
		 */
        public BCAPI.BCAPIStatus GetFileFromStoragePath(BCAPISite site, string storagePath, out byte[] data)
        {
            BCAPIREST restFileGetter = new BCAPIREST(storagePath, BCAPIREST.Method.GET, site);
			restFileGetter.SetRetryOnAuthFailure();
            restFileGetter.apiMethodName = "GetFile";

            BCAPIREST.RequestResult requestResult = restFileGetter.DoRequest();
            // Keeps the subStatus alongside the status, unlike the methods that return a plain
            // Status.
            BCAPI.BCAPIStatus bcStatus = new BCAPI.BCAPIStatus(requestResult.status, requestResult.subStatus);

            if(bcStatus.status == BCAPI.Status.STATUS_OK)
            {
                data = requestResult.GetRequestDataBinary();
            }
            else
            {
                // On failure, data holds the UTF-8 bytes of the status description, not file
                // content.
                data = System.Text.Encoding.UTF8.GetBytes(requestResult.responseStatusDescription);
            }

            return bcStatus;
        }
		

        /**
		 * Gets the contents of a particular folder with the REST API, including meta
		 * data.
		 */
		public BCAPI.BCAPIStatus GetFolderContents(BCAPISite site, string path, out string json)
		{
			// "?meta" asks for metadata. GetFileInfo sends the identical request but returns only
			// the plain status.
			BCAPIREST restFileGetter = new BCAPIREST(this.StorageURL(site, path) + "?meta", BCAPIREST.Method.GET, site);
			restFileGetter.SetRetryOnAuthFailure();
            restFileGetter.apiMethodName = "GetFolderContents";

            BCAPIREST.RequestResult requestResult = restFileGetter.DoRequest();
            BCAPI.BCAPIStatus status = new BCAPI.BCAPIStatus(requestResult.status, requestResult.subStatus);

            if(status.status == BCAPI.Status.STATUS_OK)
            {
                json = requestResult.rawResponse;
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
		}

        /**
		 * Gets the info for a file on a site
		 */
		public BCAPI.Status GetFileInfo(BCAPISite site, string path, out string json)
		{
			BCAPIREST restFileGetter = new BCAPIREST(this.StorageURL(site, path) + "?meta", BCAPIREST.Method.GET, site);
			restFileGetter.SetRetryOnAuthFailure();
            restFileGetter.apiMethodName = "GetFileInfo";

            BCAPIREST.RequestResult requestResult = restFileGetter.DoRequest();
            BCAPI.Status status = requestResult.status;

            if(status == BCAPI.Status.STATUS_OK)
            {
                json = requestResult.rawResponse;
            }
            else
            {
                json = requestResult.responseStatusDescription;
            }

            return status;
		}

        /**
		 * Deletes a file or folder in the REST API
		 */
		public BCAPI.Status DeleteFileOrFolder(BCAPISite site, string path)
		{
            // The force=false flag is sent on every delete. Only the status comes back, with no
            // response body.
            BCAPIREST restFileDeleter = new BCAPIREST(this.StorageURL(site, path)+"?force=false", BCAPIREST.Method.DELETE, site);
			restFileDeleter.SetRetryOnAuthFailure();
            restFileDeleter.apiMethodName = "DeleteFileOrFolder";

            BCAPIREST.RequestResult requestResult = restFileDeleter.DoRequest();

            return requestResult.status;
		}
	}
}
