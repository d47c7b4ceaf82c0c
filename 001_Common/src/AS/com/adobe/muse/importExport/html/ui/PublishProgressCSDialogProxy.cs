using System;
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;


namespace AS.com.adobe.muse.importExport.html.ui {	
	public class PublishProgressCSDialogProxy : Wrapper {
		public static new Class<PublishProgressCSDialogProxy> GetClass() {
			return Wrapper.GetClass<PublishProgressCSDialogProxy>();
		}
		
		/**
		* Public interface to invoker of Publish Progress dialog proxy.<p>
		*/
		public static bool InvokePublishDialogProxy(bool redirectChange, bool uploadOnlyChangedContent)
		{
			return (bool)GetClass().obj.CallMethod(Method.invokePublishDialogProxy, redirectChange, uploadOnlyChangedContent);
		}
		
		/**
		* Public interface for resuming export/publishing in the current ppCSDialogProxy again.<p>
		*/
		public static bool ResumeExport(bool repeat)
		{
			return (bool)GetClass().obj.CallMethod(Method.resumeExport, repeat);
		}

		/**
		* Public interface to close current publish or export dialog.<p>
		*/
		public static bool ClosePublishDialogProxy(bool cleanup)
		{
			return (bool)GetClass().obj.CallMethod(Method.closePublishDialogProxy, cleanup);
		}

		
		public static bool ppCSDialogProxyAlive()
		{
			return (bool)GetClass().obj.CallMethod(Method.ppCSDialogProxyAlive);
		}

		enum Method
		{
			invokePublishDialogProxy,
			resumeExport,
			closePublishDialogProxy,
			ppCSDialogProxyAlive
		}
	}
}
