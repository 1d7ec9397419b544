using System;
using System.Linq.Expressions;

#pragma warning disable 1591

namespace BrilaRa.Annotations
{
  /// <summary>
  /// Indicates that the marked method builds a string by a format pattern and arguments.
  /// The parameter named by <see cref="FormatParameterName"/> holds the format string.
  /// </summary>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// Keeps the name of the format parameter for code analysis tools to read.
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName)
    {
      FormatParameterName = formatParameterName;
    }

    public string FormatParameterName { get; private set; }
  }

  /// <summary>
  /// Indicates that the function argument should be a string literal that matches
  /// one of the parameters of the caller function.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
  public sealed class InvokerParameterNameAttribute : Attribute { }

  /// <summary>
  /// Indicates that marked element should be localized or not
  /// </summary>
  /// <example><code>
  /// [LocalizationRequiredAttribute(true)]
  /// public class Foo {
  ///   private string str = "my string"; // Warning: Localizable string
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// The parameterless form means localization is required.
    /// </summary>
    public LocalizationRequiredAttribute() : this(true) { }
    public LocalizationRequiredAttribute(bool required) { Required = required; }

    public bool Required { get; private set; }
  }

  /// <summary>
  /// When applied to a target attribute, specifies a requirement for any type marked
  /// with the target attribute to implement or inherit a specific type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  [BaseTypeRequired(typeof(Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    /// <summary>
    /// The attribute marks attribute types only, as its own BaseTypeRequired usage shows. baseType
    /// is annotated as non-null.
    /// </summary>
    public BaseTypeRequiredAttribute([NotNull] Type baseType)
    {
      BaseType = baseType;
    }

    [NotNull] public Type BaseType { get; private set; }
  }

  /// <summary>
  /// Indicates that the value of the marked element could never be <c>null</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class NotNullAttribute : Attribute { }

  /// <summary>
  /// Indicates that the method raises PropertyChanged with the property name it is given.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }

  /// <summary>
  /// Indicates that a parameter is a path to a file or a folder. The MVC view attributes derive from it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class PathReferenceAttribute : Attribute { }

  /// <summary>
  /// Indicates that the marked parameter is handled completely within the method body,
  /// e.g. an enumerable that is enumerated before the method returns.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
  public sealed class InstantHandleAttribute : Attribute { }

  /// <summary>
  /// Indicates that method doesn't contain observable side effects.
  /// The same as <see cref="System.Diagnostics.Contracts.PureAttribute"/>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class PureAttribute : Attribute {}

  /// <summary>
  /// The six location-format attributes below apply to the assembly and may repeat. Each one takes
  /// a format string that its constructor does not keep.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
   {
     /// <summary>
     /// The format argument is discarded, and the attribute only marks the assembly.
     /// </summary>
     public AspMvcAreaMasterLocationFormatAttribute(string format) { }
   }
  
  /// <summary>
  /// Same pattern for partial views within areas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaPartialViewLocationFormatAttribute(string format) { }

  }

  /// <summary>
  /// Same pattern for views within areas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaViewLocationFormatAttribute(string format) { }
  }

  /// <summary>
  /// Same pattern for master pages outside areas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcMasterLocationFormatAttribute : Attribute
  {
    public AspMvcMasterLocationFormatAttribute(string format) { }
  }

  /// <summary>
  /// Same pattern for partial views outside areas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcPartialViewLocationFormatAttribute(string format) { }
  }

  /// <summary>
  /// Same pattern for views outside areas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcViewLocationFormatAttribute : Attribute
  {
    public AspMvcViewLocationFormatAttribute(string format) { }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC master name or view name
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcMasterAttribute : Attribute {}

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is a model type
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcModelTypeAttribute : Attribute {}

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is a partial view name
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }
  
  /// <summary>
  /// ASP.NET MVC attribute. Allows disabling all inspections for an MVC action
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class AspMvcSupressViewErrorAttribute : Attribute{}

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC display template name
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcDisplayTemplateAttribute : Attribute{}

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template name
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcEditorTemplateAttribute : Attribute{ }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC template name
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcTemplateAttribute : Attribute{ }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is a view name
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewAttribute : PathReferenceAttribute{}

  /// <summary>
  /// Marks a property or parameter for MVC action selection and carries no data.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
  public sealed class AspMvcActionSelectorAttribute : Attribute{}

  /// <summary>
  /// ASP.NET Razor attribute. Indicates that a parameter or a method is a Razor section.
  /// Use this attribute for custom wrappers similar to <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
  public sealed class RazorSectionAttribute : Attribute { }
}
#pragma warning restore 1591
