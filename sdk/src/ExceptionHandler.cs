/*
 * Wraps an action in a try block that sends each caught exception to the handler given for its
 * type, in versions taking seven or eight exception types. The constructor only builds the
 * wrapping delegate, and each call of HandledAction reruns the action and the type matching.
 */
using System;

namespace sdk
{
    #region ExceptionHandler

    /// <summary>
    /// Type arguments need only derive from Exception, so two may be the same type or one may
    /// derive from another.
    /// </summary>
    public class ExceptionHandler<E1, E2, E3, E4, E5, E6, E7> where E1 : Exception
                                                                   where E2 : Exception
                                                                   where E3 : Exception
                                                                   where E4 : Exception
                                                                   where E5 : Exception
                                                                   where E6 : Exception
                                                                   where E7 : Exception
    {
        /// <summary>
        /// Being protected, derived classes can reassign this, and HandledAction returns whatever
        /// it holds.
        /// </summary>
        protected Action _handledAction;

        public ExceptionHandler( Action action
                               , Action<E1> e1Handler
                               , Action<E2> e2Handler
                               , Action<E3> e3Handler
                               , Action<E4> e4Handler
                               , Action<E5> e5Handler
                               , Action<E6> e6Handler
                               , Action<E7> e7Handler)
        {
            // The lambda captures the action and handler delegates, and constructing the object
            // invokes none of them.
            this._handledAction = () =>
                {
                    // Catch clauses are tested top to bottom and only the first match runs. If E3
                    // derives from E1, an E3 goes to e1Handler and e3Handler never sees it. An
                    // exception matching no type, or one thrown inside a handler, propagates to
                    // whoever invoked HandledAction.
                    try
                    {
                        action();
                    }
                    catch (E1 e1) { e1Handler(e1); }
                    catch (E2 e2) { e2Handler(e2); }
                    catch (E3 e3) { e3Handler(e3); }
                    catch (E4 e4) { e4Handler(e4); }
                    catch (E5 e5) { e5Handler(e5); }
                    catch (E6 e6) { e6Handler(e6); }
                    catch (E7 e7) { e7Handler(e7); }
                };
        }

        /// <summary>
        /// Returns the delegate held in the field, which may be stored and invoked repeatedly.
        /// </summary>
        public Action HandledAction { get { return this._handledAction; } }
    }

    public class ExceptionHandler<E1, E2, E3, E4, E5, E6, E7, E8> where E1 : Exception
                                                                   where E2 : Exception
                                                                   where E3 : Exception
                                                                   where E4 : Exception
                                                                   where E5 : Exception
                                                                   where E6 : Exception
                                                                   where E7 : Exception
                                                                   where E8 : Exception
    {
        protected Action _handledAction;

        public ExceptionHandler( Action action
                               , Action<E1> e1Handler
                               , Action<E2> e2Handler
                               , Action<E3> e3Handler
                               , Action<E4> e4Handler
                               , Action<E5> e5Handler
                               , Action<E6> e6Handler
                               , Action<E7> e7Handler
                               , Action<E8> e8Handler)
        {
            // The wrapping matches the seven-type class with an eighth clause tested last, so
            // e8Handler runs only when none of E1 to E7 match.
            this._handledAction = () =>
                {
                    try
                    {
                        action();
                    }
                    catch (E1 e1) { e1Handler(e1); }
                    catch (E2 e2) { e2Handler(e2); }
                    catch (E3 e3) { e3Handler(e3); }
                    catch (E4 e4) { e4Handler(e4); }
                    catch (E5 e5) { e5Handler(e5); }
                    catch (E6 e6) { e6Handler(e6); }
                    catch (E7 e7) { e7Handler(e7); }
                    catch (E8 e8) { e8Handler(e8); }
                };
        }

        public Action HandledAction { get { return this._handledAction; } }
    }
    #endregion
}
