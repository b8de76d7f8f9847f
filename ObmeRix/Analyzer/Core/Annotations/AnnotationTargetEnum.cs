/*
 * Defines the vocabularies used to describe annotated code: attributes of a whole member,
 * attributes of single parameters, the source language, and the kind of member annotated. In the
 * parameter list most security categories come as Target/Validation pairs, such as
 * SqlInjectionTarget and SqlInjectionValidation. The member-level list holds only the Target side
 * of these categories, plus flags about return values and side effects.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// Members take implicit values from 0 upward in declaration order, so CallerIsXmlParser is 0
    /// and FilePath is 27. Reordering or inserting members changes these numbers.
    /// </summary>
    public enum AnnotationAttribute
    {
        CallerIsXmlParser,
        CommandInjectionTarget,
        ConfigurationAttackTarget,
        CreateTaintObject,
        InsecureDeserializationTarget,
        LdapiInjectionTarget,
        LogInjectionTarget,
        NosqlInjectionTarget,
        NotApplyToChildClass,
        OpenRedirectTarget,
        PathTraversalTarget,
        RedosTarget,
        ReturnTaint,
        SqlInjectionTarget,
        SsrfTarget,
        TransferAnnotationToCaller,
        TransferAnnotationToReturnValue,
        XpathInjectionTarget,
        XssInjectionTarget,
        ZipslipTarget,
        Disposing,
        UseReturn,
        IsReturnsNewValue,
        IsExternalModification,
        EmptyCollectionException,
        IsCrossThreadDependent,
        ReturnsPossibleSensitiveData,
        FilePath
    }

    /// <summary>
    /// CS is 0, so a default-initialized Language value reads as CS.
    /// </summary>
    public enum Language
    {
        CS,
        CPP
    }

    /// <summary>
    /// A name shared with AnnotationAttribute is still a separate value. FilePath is 37 here but 27
    /// there, so a numeric cast between the two enums does not map names to the same names.
    /// </summary>
    public enum ParamAttribute
    {
        CommandInjectionTarget,
        CommandInjectionValidation,
        ConfigurationAttackTarget,
        Regex,
        ConfigurationAttackValidation,
        IgnoreCurrentAndNext,
        InsecureDeserializationTarget,
        InsecureDeserializationValidation,
        LdapiInjectionTarget,
        LdapiInjectionValidation,
        LogInjectionTarget,
        LogInjectionValidation,
        NosqlInjectionTarget,
        NosqlInjectionValidation,
        ObjectCreationInfector,
        OpenRedirectTarget,
        OpenRedirectValidation,
        PathTraversalTarget,
        PathTraversalValidation,
        RedosTarget,
        RedosValidation,
        SqlInjectionTarget,
        SqlInjectionValidation,
        SsrfTarget,
        SsrfValidation,
        TransferAnnotationToReturnValue,
        TransferXmlSettingsToReturn,
        XmlSourceToParse,
        XpathInjectionTarget,
        XpathInjectionValidation,
        XssInjectionTarget,
        XssInjectionValidation,
        ZipslipTarget,
        ZipslipValidation,
        Format,
        Params,
        RefOrOut,
        FilePath,
        Positive,
        Index,
        NotNull,
        NotNullAfterMethodCall,
        SensitiveData
    }

    /// <summary>
    /// Ctor is 0, so a default-initialized TypeEnum reads as a constructor.
    /// </summary>
    public enum TypeEnum
    {
        Ctor,
        Method,
        Property
    }
}
