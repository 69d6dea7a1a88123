/// <summary>
/// Seven-argument delegate returning TResult, where only the fourth argument is passed by
/// reference.
/// </summary>
internal delegate TResult RefFunc<T1, T2, T3, T4, T5, T6, T7, TResult>(T1 arg1, T2 arg2, T3 arg3, ref T4 arg4, T5 arg5, T6 arg6, T7 arg7);
