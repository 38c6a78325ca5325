/*
 * Implements a fluent switch on a Type. Each Case tests the stored type against TCase and, on a
 * match, runs its delegate. The first delegate to run sets a done flag, so every later Case,
 * Otherwise or OtherwiseThrow is skipped. Otherwise runs whenever nothing has run yet, so it must
 * come after the cases it backs up. Parameter variants pass the stored value cast to TCase, and
 * result variants expose what the chosen delegate returned.
 */
using System;
using System.Diagnostics;

using Sync.Common.Utils.Extensions;

namespace Sync.Common.Utils.TypeSwitch
{
    /// <summary>
    /// DebuggerStepThrough keeps the debugger from stepping into these members.
    /// </summary>
    [DebuggerStepThrough]
    public abstract class TypeSwitchWithResultBase<TResult>
    {
        private readonly Type type;
        /// <summary>
        /// Set by the first delegate that runs, before it runs. It never resets, so an instance
        /// selects only one branch.
        /// </summary>
        private bool done;
        private TResult result;

        protected TypeSwitchWithResultBase(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Reading the result before any branch has run throws InvalidOperationException. After an
        /// Action branch, the result is default(TResult).
        /// </summary>
        protected TResult BaseResult
        {
            get
            {
                if (!done)
                    throw new InvalidOperationException();

                return result;
            }
        }

        protected void BaseCase<TCase, TParam>(Func<TCase, TParam, TResult> func, TCase parameter1, TParam parameter2)
        {
            // The arguments are passed through as given; only the stored type decides whether this
            // case applies.
            if (this.type.Is<TCase>())
                Call(func, parameter1, parameter2);
        }

        protected void BaseCase<TCase>(Func<TCase, TResult> func, TCase parameter)
        {
            if (this.type.Is<TCase>())
                Call(func, parameter);
        }

        protected void BaseCase<TCase>(Func<TResult> func)
        {
            if (this.type.Is<TCase>())
                Call(func);
        }

        protected void BaseCase<TCase, TParam>(Action<TCase, TParam> action, TCase parameter1, TParam parameter2)
        {
            if (this.type.Is<TCase>())
                Call(action, parameter1, parameter2);
        }

        protected void BaseCase<TCase>(Action<TCase> action, TCase parameter)
        {
            if (this.type.Is<TCase>())
                Call(action, parameter);
        }

        protected void BaseCase<TCase>(Action action)
        {
            if (this.type.Is<TCase>())
                Call(action);
        }

        protected void BaseOtherwise(Func<TResult> func)
        {
            Call(func);
        }

        protected void BaseOtherwise(Action action)
        {
            Call(action);
        }

        /// <summary>
        /// The throw is wrapped in a Func so that it goes through Call and happens only if no
        /// earlier branch ran.
        /// </summary>
        protected void BaseOtherwiseThrow(string message)
        {
            Call(new Func<TResult>(() =>
            {
                throw new ArgumentException(message);
            }));
        }

        private void Call<TCase, TParam>(Func<TCase, TParam, TResult> func, TCase parameter1, TParam parameter2)
        {
            if (this.done)
                return;

            // Because done is marked before invoking, a branch that throws still counts as chosen
            // and leaves the result at its default.
            this.done = true;
            this.result = func(parameter1, parameter2);
        }

        private void Call<TCase>(Func<TCase, TResult> func, TCase parameter)
        {
            if (this.done)
                return;

            this.done = true;
            this.result = func(parameter);
        }

        private void Call(Func<TResult> func)
        {
            if (this.done)
                return;

            this.done = true;
            this.result = func();
        }

        private void Call<TCase, TParam>(Action<TCase, TParam> action, TCase parameter1, TParam parameter2)
        {
            if (this.done)
                return;

            this.done = true;
            action(parameter1, parameter2);
            // Action branches produce no value, so the result is set to default.
            this.result = default(TResult);
        }

        private void Call<TCase>(Action<TCase> action, TCase parameter)
        {
            if (this.done)
                return;

            this.done = true;
            action(parameter);
            this.result = default(TResult);
        }

        private void Call(Action action)
        {
            if (this.done)
                return;

            this.done = true;
            action();
            this.result = default(TResult);
        }
    }

    [DebuggerStepThrough]
    public abstract class TypeSwitchWithParameterAndResultBase<T, TResult> : TypeSwitchWithResultBase<TResult>
    {
        /// <summary>
        /// The value handed to cases. Each case receives it cast with as, so TCase is limited to
        /// reference types.
        /// </summary>
        private readonly T parameter;
	    
        protected TypeSwitchWithParameterAndResultBase(Type type, T parameter) : base(type)
        {
            this.parameter = parameter;
        }
		
        protected void BaseCase<TCase>(Func<TCase, TResult> func) where TCase : class
        {
            // If the type check passes but the value isn't a TCase, for example when the parameter
            // is null, the delegate receives null.
            BaseCase(func, parameter as TCase);
        }
		
        protected void BaseCase<TCase, TParam>(Func<TCase, TParam, TResult> func, TParam param) where TCase : class
        {
            BaseCase(func, parameter as TCase, param);
        }
		
        protected void BaseCase<TCase>(Action<TCase> action) where TCase : class
        {
            BaseCase(action, parameter as TCase);
        }
		
        protected void BaseCase<TCase, TParam>(Action<TCase, TParam> action, TParam param) where TCase : class
        {
            BaseCase(action, parameter as TCase, param);
        }
    }

    [DebuggerStepThrough]
    public class TypeSwitch : TypeSwitchWithResultBase<object>
    {
        /// <summary>
        /// The constructor is internal, so instances are created only inside this assembly.
        /// </summary>
        internal TypeSwitch(Type type) : base(type)
        {
        }

        /// <summary>
        /// Each method returns this so cases can be chained, e.g.
        /// Case&lt;A&gt;(...).Case&lt;B&gt;(...).Otherwise(...).
        /// </summary>
        public TypeSwitch Case<TCase>(Action action)
        {
            BaseCase<TCase>(action);

            return this;
        }

        public TypeSwitch Otherwise(Action action)
        {
            BaseOtherwise(action);

            return this;
        }

        public TypeSwitch OtherwiseThrow(string message)
        {
            BaseOtherwiseThrow(message);

            return this;
        }
    }

    [DebuggerStepThrough]
    public class TypeSwitchWithParameter<T> : TypeSwitchWithParameterAndResultBase<T, object>
    {
        internal TypeSwitchWithParameter(Type type, T parameter) : base(type, parameter)
        {
        }

        /// <summary>
        /// The extra argument is passed to the action alongside the cast value.
        /// </summary>
        public TypeSwitchWithParameter<T> Case<TCase, TParam>(Action<TCase, TParam> action, TParam param) where TCase: class
        {
            BaseCase(action, param);

            return this;
        }

        public TypeSwitchWithParameter<T> Case<TCase>(Action<TCase> action) where TCase : class
        {
            BaseCase(action);

            return this;
        }

        public TypeSwitchWithParameter<T> Otherwise(Action action)
        {
            BaseOtherwise(action);

            return this;
        }

        public TypeSwitchWithParameter<T> OtherwiseThrow(string message)
        {
            BaseOtherwiseThrow(message);

            return this;
        }
    }

    [DebuggerStepThrough]
    public class TypeSwitchWithResult<T, TResult> : TypeSwitchWithResultBase<TResult>
    {
        internal TypeSwitchWithResult(Type type) : base(type)
        {
        }

        /// <summary>
        /// Read after the chain. It throws if no case matched and no Otherwise ran.
        /// </summary>
        public TResult Result => BaseResult;

        /// <summary>
        /// The delegate takes no argument; the type alone selects it.
        /// </summary>
        public TypeSwitchWithResult<T, TResult> Case<TCase>(Func<TResult> func) where TCase : class
        {
            BaseCase<TCase>(func);

            return this;
        }

        public TypeSwitchWithResult<T, TResult> Otherwise(Func<TResult> func)
        {
            BaseOtherwise(func);

            return this;
        }

        public TypeSwitchWithResult<T, TResult> OtherwiseThrow(string message)
        {
            BaseOtherwiseThrow(message);

            return this;
        }
    }

    [DebuggerStepThrough]
    public class TypeSwitchWithParameterAndResult<T, TResult> : TypeSwitchWithParameterAndResultBase<T, TResult>
    {
        internal TypeSwitchWithParameterAndResult(Type type, T parameter) : base(type, parameter)
        {
        }

        public TResult Result => BaseResult;

        /// <summary>
        /// Receives the stored value cast to TCase.
        /// </summary>
        public TypeSwitchWithParameterAndResult<T, TResult> Case<TCase>(Func<TCase, TResult> func) where TCase : class
        {
            BaseCase(func);

            return this;
        }

        public TypeSwitchWithParameterAndResult<T, TResult> Otherwise(Func<TResult> func)
        {
            BaseOtherwise(func);

            return this;
        }

        public TypeSwitchWithParameterAndResult<T, TResult> OtherwiseThrow(string message)
        {
            BaseOtherwiseThrow(message);

            return this;
        }
    }
}
