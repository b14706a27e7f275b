/*
 * Runs a delegate with zero to seven arguments by packaging it and its arguments in a dispatcher
 * object of matching arity and calling Post on it. Each RunAction method is a thin generic front
 * end: callers pick the overload by argument count, and the type parameters are inferred from the
 * action. When and on which thread the action runs is decided by each dispatcher's Post, not here.
 * These methods do nothing after Post.
 */
namespace Invocation
{
    /// <summary>
    /// Holds no state; each call builds a fresh dispatcher, so concurrent calls share nothing here.
    /// </summary>
    internal static class DelegateRunner
    {
        /// <summary>
        /// NoInlining stops the JIT from folding this method into its caller, so each call keeps
        /// its own stack frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction(System.Action action)
        {
            // The action is handed over unchanged, with no null check here.
            NoArgDispatch.NoArgDispatcher dispatcher = new NoArgDispatch.NoArgDispatcher(action);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction1<T1>(System.Action<T1> action, T1 arg1)
        {
            // Arguments are passed to the dispatcher at call time, so later reassignment of the
            // caller's variables does not reach it. Objects those variables refer to can still
            // change.
            OneArgDispatch.OneArgDispatcher<T1> dispatcher = new OneArgDispatch.OneArgDispatcher<T1>(action, arg1);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction2<T1, T2>(System.Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            // arg1 maps to T1 and arg2 to T2, in the constructor's order.
            TwoArgDispatch.TwoArgDispatcher<T1, T2> dispatcher = new TwoArgDispatch.TwoArgDispatcher<T1, T2>(action, arg1, arg2);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction3<T1, T2, T3>(System.Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            ThreeArgDispatch.ThreeArgDispatcher<T1, T2, T3> dispatcher = new ThreeArgDispatch.ThreeArgDispatcher<T1, T2, T3>(action, arg1, arg2, arg3);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction4<T1, T2, T3, T4>(System.Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            FourArgDispatch.FourArgDispatcher<T1, T2, T3, T4> dispatcher = new FourArgDispatch.FourArgDispatcher<T1, T2, T3, T4>(action, arg1, arg2, arg3, arg4);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction5<T1, T2, T3, T4, T5>(System.Action<T1, T2, T3, T4, T5> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            FiveArgDispatch.FiveArgDispatcher<T1, T2, T3, T4, T5> dispatcher = new FiveArgDispatch.FiveArgDispatcher<T1, T2, T3, T4, T5>(action, arg1, arg2, arg3, arg4, arg5);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction6<T1, T2, T3, T4, T5, T6>(System.Action<T1, T2, T3, T4, T5, T6> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6)
        {
            // Example: RunAction6((a, b, c, d, e, f) => ..., 1, 2, 3, 4, 5, 6) infers all six type
            // arguments as int and builds a SixArgDispatcher<int, int, int, int, int, int>.
            SixArgDispatch.SixArgDispatcher<T1, T2, T3, T4, T5, T6> dispatcher = new SixArgDispatch.SixArgDispatcher<T1, T2, T3, T4, T5, T6>(action, arg1, arg2, arg3, arg4, arg5, arg6);
            dispatcher.Post();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RunAction7<T1, T2, T3, T4, T5, T6, T7>(System.Action<T1, T2, T3, T4, T5, T6, T7> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7)
        {
            // Seven is the highest arity offered; a delegate needing more arguments has no
            // overload here.
            SevenArgDispatch.SevenArgDispatcher<T1, T2, T3, T4, T5, T6, T7> dispatcher = new SevenArgDispatch.SevenArgDispatcher<T1, T2, T3, T4, T5, T6, T7>(action, arg1, arg2, arg3, arg4, arg5, arg6, arg7);
            dispatcher.Post();
        }
    }
}
