using System;
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;


namespace AS.com.adobe.muse.importExport.html.classes {	
	public class MuseSiteExportPreferences : Wrapper {
		
		public static new Class<MuseSiteExportPreferences> GetClass() {
			return Wrapper.GetClass<MuseSiteExportPreferences>();
		}
		
		/**
		 * Inflate MuseSiteExportPreferences from the given document object<p>
		
		* @param frontDocObj - Type <code>Avm::Obj</code> - Frontmost document to work with
		 * @return <code>MuseSiteExportPreferences</code> - Hook for manipulating and getting Muse Site Preferences. 
		 */
		public static MuseSiteExportPreferences FromDoc(Avm::Obj frontDocObj)
		{
			return new MuseSiteExportPreferences((Avm::Obj)GetClass().obj.CallMethod(Method.fromDoc, frontDocObj));
		}
		
		/**
		 * Save the current values to the document<p>
		 */
		public void SaveToDoc()
		{
			obj.CallMethod(Method.saveToDoc);
		}
		
		/**
		 * Set the bcSite object given the id
		
		* @param id - Type <code>string</code>
		 */
		public void SetBCSiteID(string id)
		{
			obj.CallMethod(Method.setBCSiteID, id);
		}

		/**
		 * Populates the Other Server FTP user name, password and ftpMode properties based on the server name.
		 */
		public virtual void GetFTPCredentials()
		{
			obj.CallMethod(Method.getFTPCredentials);
		}

		public bool useJSRedirect
		{
			get { return (bool)obj.GetProperty(Property.useJSRedirect); }
			set { obj.SetProperty(Property.useJSRedirect, (Avm::Atom)value); }
		}

		public virtual AS.com.adobe.muse.importExport.bcdotnet.BCPersistedSite prefsBCSite
		{
			get { return new AS.com.adobe.muse.importExport.bcdotnet.BCPersistedSite(obj.GetProperty(Property.prefsBCSite)); }
		}
		
		public bool pushedWorkflowNotificationEmail
		{
			get { return (bool)obj.GetProperty(Property.pushedWorkflowNotificationEmail); }
			set { obj.SetProperty(Property.pushedWorkflowNotificationEmail, (Avm::Atom)value); }
		}
		/**
		 * The remote directory for the site.<p>
		 */
		public string remoteDir
		{
			get { return (string)obj.GetProperty(Property.remoteDir); }
			set { obj.SetProperty(Property.remoteDir, (Avm::Atom)value); }
		}
		
		/**
		 * The domain name of the site.<p>
		 */
		public virtual string domainName
		{
			get { return (string)obj.GetProperty(Property.domainName); }
			set { obj.SetProperty(Property.domainName, (Avm::Atom)value); }
		}
		
		/**
		 * The name of the other server.<p>
		 */
		public virtual string otherServer
		{
			get { return (string)obj.GetProperty(Property.otherServer); }
			set { obj.SetProperty(Property.otherServer, (Avm::Atom)value); }
		}

        /**
		 * The remote directory for the ftp portion of publish
		 */
		public virtual string ftpRemoteDir
		{
			get { return (string)obj.GetProperty(Property.ftpRemoteDir); }
			set { obj.SetProperty(Property.ftpRemoteDir, (Avm::Atom)value); }
		}
				
		/**
		 * The user name used for the other server.<p>
		 */
		public virtual string otherUsername
		{
			get { return (string)obj.GetProperty(Property.otherUsername); }
			set { obj.SetProperty(Property.otherUsername, (Avm::Atom)value); }
		}
		
		/**
		 * The password used for the other server.<p>
		 */
		public virtual string otherPassword
		{
			get { return (string)obj.GetProperty(Property.otherPassword); }
			set { obj.SetProperty(Property.otherPassword, (Avm::Atom)value); }
		}
		
		/**
		 * Whether authentication is via FTP or Local/Network<p>
		 */
		public virtual string ftpMode
		{
			get { return (string)obj.GetProperty(Property.ftpMode); }
			set { obj.SetProperty(Property.ftpMode, (Avm::Atom)value); }
		}

    
		private MuseSiteExportPreferences (Avm::Obj prefsObj) : base(prefsObj) {
		}

		protected MuseSiteExportPreferences() {}

		enum Method
		{
			fromDoc,
			saveToDoc,
			setBCSiteID,
			getFTPCredentials,
		}
		enum Property
		{
			domainName,
			useJSRedirect,
			prefsBCSite,
			pushedWorkflowNotificationEmail,

			remoteDir,
			otherServer,
            ftpRemoteDir,
			otherUsername,
			otherPassword,
			ftpMode,
		}
	}
}
