/*
 * Exposes read-only flags of one ActionScript application-state object to C#. The wrapper for that
 * object is fetched lazily from the ActionScript class's static instance property on first use and
 * then kept in a static field. The trackerActive and isAppInModalState properties go through that
 * wrapper and read the property again on every access, so each read reflects the ActionScript
 * value at that moment.
 */
using Common.Actionscript;

namespace AS
{
    namespace com.adobe.common.utils
    {
        public class ApplicationState : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.ApplicationState> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.ApplicationState>(); }

            private enum Property
            {
                instance,
                isAppInModalState,
                trackerActive,
            }

            /// <summary>
            /// Holds the shared wrapper. It is null until instance is first read, and nothing in
            /// this class resets it afterwards.
            /// </summary>
            static private ApplicationState sInstance = null;
            static private readonly object sInstanceLock = new object();

            static public bool trackerActive
            {
                get
                {
                    // Unboxing to bool throws if the property comes back as anything other than a
                    // boxed bool.
                    return (bool)instance.obj.GetProperty(Property.trackerActive);
                }
            }

            static public bool isAppInModalState
            {
                get
                {
                    return (bool)instance.obj.GetProperty(Property.isAppInModalState);
                }
            }

            static public ApplicationState instance
            {
                get
                {
                    // Double-checked locking: the unlocked test skips the lock once the wrapper
                    // exists. The second test under the lock stops two threads that both saw null
                    // from wrapping the object twice.
                    if (sInstance == null)
                    {
                        lock (sInstanceLock)
                        {
                            if (sInstance == null)
                            {
                                sInstance = new ApplicationState(Obj.Wrap(GetClass().obj.GetProperty(Property.instance)));
                            }
                        }
                    }
                    return sInstance;
                }
            }

            /// <summary>
            /// The constructor is private, so instances come only from the instance property.
            /// </summary>
            private ApplicationState(Obj appObj)
                : base(appObj)
            {
            }
        }
    }
}
