/*
 * Wraps a keychain object and forwards a request for BC credentials to it, passing a
 * caller-supplied object together with two fixed field-name strings.
 */
namespace AS.com.adobe.pash.ape {
    using Common.Actionscript;

    public class Keychain : Wrapper {

        // Client code construction
        public Keychain(Atom toWrap) : base(toWrap) {
        }

        // Framework construction
        public Keychain(Obj obj) : base(obj) {
        }

        private enum Method {
            getBCCredentials,
        }

        /// <summary>
        /// apeObj goes first, followed by the literals "username" and "password" unchanged.
        /// </summary>
        public void GetBCCredentials(Obj apeObj) {
            obj.CallMethod(Method.getBCCredentials, apeObj, "username", "password");
        }

    }
}
