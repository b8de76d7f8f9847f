/*
 * Holds a fixed merge mode, additional info and transmission mode for one field; private setters
 * mean the values come only from a constructor. Any property a constructor doesn't set keeps its
 * type's default value. AllowMultiple = false lets a field carry at most one instance.
 */
namespace BelraVex.ObmeRix.Core.VirtualValues
{
    using System;

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class AdvancedAnnotationAttribute : Attribute
    {
        public AnnotationMergeMode MergeMode { get; private set; }
        public AdditionalAnnotationInfo AdditionalInformation { get; private set; }
        public TransmissionMode TransmissionMode { get; private set; }

        /// <summary>
        /// The only constructor that picks ExtendedTransmission. The parameterized constructors
        /// fall back to RegularTransmission when no transmission mode is passed.
        /// </summary>
        public AdvancedAnnotationAttribute()
        {
            TransmissionMode = TransmissionMode.ExtendedTransmission;
        }

        public AdvancedAnnotationAttribute(AdditionalAnnotationInfo additionalInformation, TransmissionMode transmissionMode = TransmissionMode.RegularTransmission)
        {
            AdditionalInformation = additionalInformation;
            TransmissionMode = transmissionMode;
        }

        public AdvancedAnnotationAttribute(AnnotationMergeMode mergeMode, TransmissionMode transmissionMode = TransmissionMode.RegularTransmission)
        {
            MergeMode = mergeMode;
            TransmissionMode = transmissionMode;
        }

        public AdvancedAnnotationAttribute(AnnotationMergeMode mergeMode, AdditionalAnnotationInfo additionalInformation, TransmissionMode transmissionMode = TransmissionMode.RegularTransmission)
        {
            MergeMode = mergeMode;
            AdditionalInformation = additionalInformation;
            TransmissionMode = transmissionMode;
        }
    }
}
