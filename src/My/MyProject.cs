/*
 * Lazily creates and caches one MyApplication, MyComputer and User object per thread, handing each
 * out through a static getter that builds it on first access.
 */
namespace EvdaZo.My {
    
    
    internal sealed class MyProject {
        /// <summary>
        /// ThreadStatic gives every thread its own copy of this field, so each thread starts at
        /// null and gets a separate instance.
        /// </summary>
        [System.ThreadStatic]
        private static MyApplication application;
        [System.ThreadStatic]
        private static MyComputer computer;
        [System.ThreadStatic]
        private static Microsoft.VisualBasic.ApplicationServices.User user;
        public static MyApplication Application {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                // No lock is needed because the field is per-thread, and later calls on the same
                // thread return the cached object.
                if ((MyProject.application == null)) {
                    MyProject.application = new MyApplication();
                }
                return MyProject.application;
            }
        }
        public static MyComputer Computer {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                if ((MyProject.computer == null)) {
                    MyProject.computer = new MyComputer();
                }
                return MyProject.computer;
            }
        }
        public static Microsoft.VisualBasic.ApplicationServices.User User {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                if ((user == null)) {
                    user = new Microsoft.VisualBasic.ApplicationServices.User();
                }
                return user;
            }
        }
    }
}
