using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// Makes the renderer of a report format for the warnings, filtered by the levels and codes
    /// the arguments give and by the codes the settings file disables.
    /// </summary>
    public class PlogRenderFactory
    {
        private readonly ParsedArguments _parsedArgs;
        private readonly IEnumerable<ErrorInfoAdapter> _errors;

        public PlogRenderFactory(ParsedArguments parsedArgs, IEnumerable<ErrorInfoAdapter> errors, ILogger logger = null)
        {
            _parsedArgs = parsedArgs;

            // The cast gives both sides of ?? one type. No codes from the arguments means an empty
            // sequence, not null.
            var disabledErrorCodes = (IEnumerable<string>)parsedArgs.DisabledErrorCodes ?? Enumerable.Empty<string>();
            var settings = LoadSettings(parsedArgs.SettingsPath);
            if (settings != null)
                disabledErrorCodes = disabledErrorCodes.Union(settings.DisableDetectableErrors.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            // Filtered once into a list that every renderer made by this factory shares.
            _errors = Utils.FilterErrors(errors, parsedArgs.LevelMap, disabledErrorCodes).ToList();
        }

        /// <summary>
        /// The settings of the file, or null when no settings file is given.
        /// </summary>
        public static ApplicationSettings LoadSettings(string settingsPath)
        {
            // A null, empty or whitespace-only path means no settings file and no extra disabled
            // codes.
            if (string.IsNullOrWhiteSpace(settingsPath))
                return null;

            var settings = new ApplicationSettings();
            // The settings are passed by ref, so the loader may replace the instance; whatever it
            // leaves there is returned.
            SettingsUtils.LoadSettings(settingsPath, ref settings);
            return settings;
        }

        public IPlogRenderer GetRenderService(LogRenderType renderType, EventHandler<RenderCompleteEventArgs> completedEvent = null)
        {
            IPlogRenderer renderer;
            switch (renderType)
            {
                case LogRenderType.Html:
                    renderer = new HtmlPlogRenderer(_parsedArgs.RenderInfo, _errors, _parsedArgs.ErrorCodeMappings, _parsedArgs.OutputNameTemplate);
                    break;
                case LogRenderType.FullHtml:
                    renderer = new FullHtmlPlogRenderer(_parsedArgs.RenderInfo, _errors, _parsedArgs.ErrorCodeMappings, _parsedArgs.OutputNameTemplate);
                    break;
                case LogRenderType.Txt:
                    renderer = new TxtPlogRenderer(_parsedArgs.RenderInfo, _errors, _parsedArgs.ErrorCodeMappings, _parsedArgs.OutputNameTemplate);
                    break;
                case LogRenderType.Csv:
                    renderer = new CsvPlogRenderer(_parsedArgs.RenderInfo, _errors, _parsedArgs.ErrorCodeMappings, _parsedArgs.OutputNameTemplate);
                    break;
                default:
                    throw new NotSupportedException($"The {renderType} report format is not supported.");
            }

            // The handler is attached before the renderer reaches the caller, so it is in place
            // before any render can start.
            if (completedEvent != null)
                renderer.RenderComplete += completedEvent;

            return renderer;
        }
    }
}
