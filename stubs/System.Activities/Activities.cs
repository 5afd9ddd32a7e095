// Stand-in for Windows Workflow Foundation 4 (System.Activities), which Mono lacks: only what
// Lesson9 and its XAML use. A workflow runs its body once, each step's "[name]" arguments bound
// to the root's argument of that name.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities")]

namespace System.Activities
{
    [ContentProperty("Implementation")]
    public abstract class Activity
    {
        /// <summary>
        /// Here Implementation is an Activity set as XAML content, whereas in WF4 it is a
        /// Func&lt;Activity&gt; that builds the body.
        /// </summary>
        public Activity Implementation { protected get; set; }

        internal virtual void Run(CodeActivityContext context)
        {
            if (Implementation != null)
            {
                Implementation.Run(context);
            }
        }
    }

    public abstract class CodeActivity<TResult> : Activity
    {
        public OutArgument<TResult> Result { get; set; }

        protected abstract TResult Execute(CodeActivityContext context);

        internal override void Run(CodeActivityContext context)
        {
            TResult result = Execute(context);
            if (Result != null)
            {
                Result.Set(context, result);
            }
        }
    }

    // Holds the values of the root's arguments by name while the workflow runs.
    public sealed class CodeActivityContext
    {
        internal readonly IDictionary<string, object> Values = new Dictionary<string, object>();
    }

    // Mono's XAML reader finds the converter of each concrete argument type through this provider.
    [TypeDescriptionProvider(typeof(ArgumentDescriptionProvider))]
    public abstract class Argument
    {
        internal string Name;
    }

    public sealed class InArgument<T> : Argument
    {
        public T Get(CodeActivityContext context)
        {
            return (T)context.Values[Name];
        }
    }

    public sealed class OutArgument<T> : Argument
    {
        public void Set(CodeActivityContext context, T value)
        {
            context.Values[Name] = value;
        }
    }

    sealed class ArgumentDescriptionProvider : TypeDescriptionProvider
    {
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            return new ArgumentDescriptor(objectType);
        }
    }

    sealed class ArgumentDescriptor : CustomTypeDescriptor
    {
        readonly Type argumentType;

        public ArgumentDescriptor(Type argumentType)
        {
            this.argumentType = argumentType;
        }

        public override TypeConverter GetConverter()
        {
            return (TypeConverter)Activator.CreateInstance(typeof(ArgumentConverter<>).MakeGenericType(argumentType));
        }
    }

    // Turns "[name]" into an argument bound to the root's argument of that name.
    sealed class ArgumentConverter<TArgument> : TypeConverter where TArgument : Argument, new()
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only the text between the brackets is kept and used as the name of a root argument,
            // so "[aAlbumId]" binds to aAlbumId. In WF4 the bracketed text is a Visual Basic
            // expression that is evaluated when the activity runs.
            return new TArgument { Name = ((string)value).Trim('[', ']') };
        }
    }

    public static class WorkflowInvoker
    {
        public static IDictionary<string, object> Invoke(Activity workflow, IDictionary<string, object> inputs)
        {
            var arguments = workflow.GetType().GetProperties().Where(p => typeof(Argument).IsAssignableFrom(p.PropertyType)).ToList();
            var context = new CodeActivityContext();
            foreach (var argument in arguments)
            {
                Type type = argument.PropertyType.GetGenericArguments()[0];
                context.Values[argument.Name] = type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            foreach (var input in inputs)
            {
                if (!arguments.Any(p => p.Name == input.Key && p.PropertyType.GetGenericTypeDefinition() == typeof(InArgument<>)))
                {
                    throw new ArgumentException("The workflow has no in-argument named '" + input.Key + "'.", "inputs");
                }
                context.Values[input.Key] = input.Value;
            }
            workflow.Run(context);
            return arguments.Where(p => p.PropertyType.GetGenericTypeDefinition() == typeof(OutArgument<>))
                .ToDictionary(p => p.Name, p => context.Values[p.Name]);
        }
    }
}
