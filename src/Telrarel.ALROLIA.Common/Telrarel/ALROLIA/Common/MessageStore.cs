namespace Telrarel.ALROLIA.Common
{
    /// <summary>
    /// This is a class to save code message data of ALROLIA.
    /// </summary>
    public static class MessageStore
    {
        /// <summary>
        /// This is a code message regarding unknown error.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 1));

        /// <summary>
        /// This is a code message regarding folder path check.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 2));

        /// <summary>
        /// This is a code message regarding parameter.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 3));

        /// <summary>
        /// This is a code message regarding parameter.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 4));

        /// <summary>
        /// This is a code message regarding parameter.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 5));

        /// <summary>
        /// This is a code message regarding dll-name of parameter.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 6));

        /// <summary>
        /// This is a code message regarding nullable SetQualData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 7));

        /// <summary>
        /// This is a code message regarding nullable SetQualifiedData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 8));

        /// <summary>
        /// This is a code message regarding nullable SetQuantData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 9));

        /// <summary>
        /// This is a code message regarding ProcessDataAccessor.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 10));

        /// <summary>
        /// This is a code message regarding ResultSetDataAccessor.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 11));

        /// <summary>
        /// This is a code message regarding emptyResults.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 12));

        /// <summary>
        /// This is a code message regarding qualData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 13));

        /// <summary>
        /// This is a code message regarding quantData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 14));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia001015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 15), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding undefined  ByteOrder of InstrumentData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia501016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 16));

        /// <summary>
        /// This is a code message regarding missing dll.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia001017 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 17), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MissingDLL]);

        /// <summary>
        /// This is a code message regarding file corruption.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia001018 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 18), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding import-dll-not-found.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia001019 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 19), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// This is a code message regarding RuntimeException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia502001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.HiveConvertCommon, 1));

        /// <summary>
        /// This is a code message regarding only for qualitative data reading.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia502002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.HiveConvertCommon, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.OnlyForQual]);

        /// <summary>
        /// This is a code message regarding "Unknown" .
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia502003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.HiveConvertCommon, 3));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia013001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.TelrarelHive, 1), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding IO.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia511001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.TelrarelAbfV1, 1));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia011002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.TelrarelAbfV1, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding IO.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia512001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.TelrarelAbfV2, 1));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia012002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.TelrarelAbfV2, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding existing retrieveDIA information.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.AgRetrieveDiaInfo, ResourceStrings.GetString(64430933)));

        /// <summary>
        /// This is a code message regarding multiple precursor.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 2), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.AgMultiplePrecursor, ResourceStrings.GetString(64430963)));

        /// <summary>
        /// This is a code message regarding precursor not found.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 3), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.PrecursorNotFound, ResourceStrings.GetString(64430867)));

        /// <summary>
        /// This is a code message regarding MRM mismatch.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 4), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.AgMrmMissMatch, ResourceStrings.GetString(64430899)));

        /// <summary>
        /// This is a code message regarding analog analysis list.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 5), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AgAnalogAnalysisList, ResourceStrings.GetString(64430892)));

        /// <summary>
        /// This is a code message regarding analog analysis.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 6), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AnalogAnalysis, ResourceStrings.GetString(64431090)));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia031007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 8));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia031009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 9), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 10));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 11));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 12));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia531013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 13));

        /// <summary>
        /// This is a code message regarding RuntimeException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia031014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 14), new AlroliaOwnExceptionMessageSource(ResourceStrings.GetString(64430996)));

        /// <summary>
        /// This is a code message regarding missing dll.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia031015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AgilentMassHunter, 15), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia032001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AgilentChemStation, 1), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia532002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentChemStation, 2));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia532003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentChemStation, 3));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia532004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentChemStation, 4));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia532005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentChemStation, 5));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia532006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AgilentChemStation, 6));

        /// <summary>
        /// This is a code message regarding compound to compound detail source.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia535001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.PrecursorNotFound, ResourceStrings.GetString(64430694)));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MultiBytesPathExtraMsg]);

        /// <summary>
        /// This is a code message regarding status return from DataAccessor.GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 3), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding status return from DataAccessor.GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 4), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.OnlyForQual]);

        /// <summary>
        /// This is a code message regarding status return from DataAccessor.GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 5), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding status return from DataAccessor.GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 6), new AlroliaOwnExceptionMessageSource(ResourceStrings.GetString(64430599)));

        /// <summary>
        /// This is a code message regarding BDal.dll not found.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia035007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerCompassXtract, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 1));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 2));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 3));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia036004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerTims, 4), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.OnlyForQual]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 5));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 6));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia036007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerTims, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 8));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 9));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 10));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 11));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 12));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 13));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 14));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia536015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.BrukerTims, 15));

        /// <summary>
        /// This is a code message regarding BTimsReader dll-name.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia036016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerTims, 16), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// This is a code message regarding status return from DataAccessor.GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia036017 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.BrukerTims, 17), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MissingDLL]);

        /// <summary>
        /// This is a code message regarding File System.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 1));

        /// <summary>
        /// This is a code message regarding MSConvertへのデータ受け渡し.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 2));

        /// <summary>
        /// This is a code message regarding parse error of value.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 3));

        /// <summary>
        /// This is a code message regarding File System.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 4));

        /// <summary>
        /// This is a code message regarding imeiTextFile.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 5));

        /// <summary>
        /// This is a code message regarding parse error errors.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 6));

        /// <summary>
        /// This is a code message regarding graphScaleFilePath.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 7));

        /// <summary>
        /// This is a code message regarding metinoXmlFile.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 8));

        /// <summary>
        /// This is a code message regarding parse error of number.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 9));

        /// <summary>
        /// This is a code message regarding threeDimHeightMatrix.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 10));

        /// <summary>
        /// This is a code message regarding threeDimStartTimeMatrix.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 11));

        /// <summary>
        /// This is a code message regarding threeDimEndTimeMatrix.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 12));

        /// <summary>
        /// This is a code message regarding query received from DataAccessor.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 13));

        /// <summary>
        /// This is a code message regarding newNode.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 14));

        /// <summary>
        /// This is a code message regarding fileNameSet.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 15));

        /// <summary>
        /// This is a code message regarding confluenceListSet.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 16));

        /// <summary>
        /// This is a code message regarding resultSetList.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520017 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 17));

        /// <summary>
        /// This is a code message regarding recordList.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520018 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 18));

        /// <summary>
        /// This is a code message regarding spectrumListRecordSet.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia520019 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.XmlCommon, 19));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia022001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.MzML, 1), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding "No scan data"　etc.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 2));

        /// <summary>
        /// Internal-error entry for the MzML source, number 3. It carries no message text and no
        /// result-detail template, so the reader has only the code to go on.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 3));

        /// <summary>
        /// This is a code message regarding PcdRawFileListReader.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 4));

        /// <summary>
        /// This is a code message regarding PcdXmlProduceException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 5));

        /// <summary>
        /// This is a code message regarding NonActiveException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 6));

        /// <summary>
        /// This is a code message regarding ChromatogramScanType.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 7));

        /// <summary>
        /// This is a code message regarding MS scan type that is undefined in ALROLIA.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 8));

        /// <summary>
        /// This is a code message regarding MS spectrum scan type that is undefined in ALROLIA.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 9));

        /// <summary>
        /// This is a code message regarding MS product scan type that is undefined in ALROLIA.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 10));

        /// <summary>
        /// This is a code message regarding injury class being undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 11));

        /// <summary>
        /// This is a code message regarding data key being  undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 12));

        /// <summary>
        /// This is a code message regarding imagingPixelSize being  undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 13));

        /// <summary>
        /// This is a code message regarding one dimensional data array type being undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 14));

        /// <summary>
        /// This is a code message regarding if binary data setting is undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 15));

        /// <summary>
        /// This is a code message regarding if binary data setting,compression is undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 16));

        /// <summary>
        /// This is a code message regarding if one dimensional data array type,compression is undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522017 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 17));

        /// <summary>
        /// This is a code message regarding scan with MS1 set %1$1 number %2$1 does not exist.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522018 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 18));

        /// <summary>
        /// This is a code message regarding parameter specification of time range etc.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522019 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 19));

        /// <summary>
        /// This is a code message regarding scanType being undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522020 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 20));

        /// <summary>
        /// This is a code message regarding chromatogramType being undefined.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522021 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 21));

        /// <summary>
        /// This is a code message regarding other unknown errors.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522022 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 22));

        /// <summary>
        /// This is a code message regarding time range etc.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522023 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 23));

        /// <summary>
        /// This is a code message regarding precision-definedness of binary classification data array(s).
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia522024 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzML, 24));

        /// <summary>
        /// This is a code message regarding existing unread information.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia021001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.MzXml, 1), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.OnlyForQual]);

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia021002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.MzXml, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding ALROLIA file System.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 3));

        /// <summary>
        /// This is a code message regarding data receiving from MSConvert.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 4));

        /// <summary>
        /// This is a code message regarding parse error of value.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 5));

        /// <summary>
        /// This is a code message regarding file system.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 6));

        /// <summary>
        /// This is a code message regarding imeiTextFile.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 7));

        /// <summary>
        /// This is a code message regarding xml formatted texts of error.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 8));

        /// <summary>
        /// This is a code message regarding imgScaleFilePath.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 9));

        /// <summary>
        /// This is a code message regarding threeDimStartTimeMatrix.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 10));

        /// <summary>
        /// This is a code message regarding threeDimEndTimeMatrix.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 11));

        /// <summary>
        /// This is a code message regarding negative interval.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 12));

        /// <summary>
        /// This is a code message regarding scanList.Length == scanEndEvtList.Length == scanEndTimeList.Length.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 13));

        /// <summary>
        /// This is a code message regarding dataTable.Rows.Count == dataTable.Columns.Count.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 14));

        /// <summary>
        /// This is a code message regarding fileNameArray.Length == confluenceArray.Length.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 15));

        /// <summary>
        /// This is a code message regarding PcdRawFileListReader.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia521016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.MzXml, 16));

        /// <summary>
        /// This is a code message regarding metinoXmlString.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 1));

        /// <summary>
        /// This is a code message regarding (MS2 of iTRAQ of specified product scan number) or (MS2, MS3 of EneOnQuant of specified precursor scan number) is not found..
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 2));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 3));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 4));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 5));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 6));

        /// <summary>
        /// This is a code message regarding main file miss.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 7));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 8));

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 9));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia025010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.NetCdf, 10), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MultiBytesPathExtraMsg]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia525011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.NetCdf, 11));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia025012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.NetCdf, 12), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding missing dll.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia025013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.NetCdf, 13), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MissingDLL]);

        /// <summary>
        /// This is a code message regarding file corruption.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia025014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.NetCdf, 14), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding import-dll-not-found.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia025015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.NetCdf, 15), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// This is a code message regarding compound to spectrum detail source error.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.SxSampleError, ResourceStrings.GetString(64430745)));

        /// <summary>
        /// This is a code message regarding spectrum to compound detail source error.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 2), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AnalogAnalysis, ResourceStrings.GetString(64430769)));

        /// <summary>
        /// This is a code message regarding sample same name.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia041003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff, 3), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding GetStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia041004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff, 4), new AlroliaOwnExceptionMessageSource(ResourceStrings.GetString(64430417)));

        /// <summary>
        /// This is a code message regarding retrieve SN_Ratio.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 5));

        /// <summary>
        /// This is a code message regarding GetSampleRecord.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 6));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia041007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding file access status.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 8));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia041009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff, 9), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding EvaluateConstraint.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 10));

        /// <summary>
        /// This is a code message regarding OverlappingConstraint.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 11));

        /// <summary>
        /// This is a code message regarding ABSciexData.dll.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia541012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.SciexWiff, 12));

        /// <summary>
        /// This is a code message regarding RuntimeException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia041013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff, 13), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.NoDataSample, ResourceStrings.GetString(64430443)));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia042001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.SciexWiff2, 1), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding CompoundToEvent.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia551001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.SzCompoundToEvent, ResourceStrings.GetString(64430338)));

        /// <summary>
        /// This is a code message regarding EventToCompound.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia551002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 2), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.SzEventToCompound, ResourceStrings.GetString(64430371)));

        /// <summary>
        /// This is a code message regarding CompoundComment1Rt.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia551003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 3), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.SzCompoundComment1RtRange, ResourceStrings.GetString(64430528)));

        /// <summary>
        /// This is a code message regarding RefIon.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia551004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 4), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Information, AlroliaResultDetailCategoryTags.SzUnusedRefIon, ResourceStrings.GetString(64430569)));

        /// <summary>
        /// This is a code message regarding Xdata.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia551005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 5), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AnalogAnalysis, ResourceStrings.GetString(64430469)));

        /// <summary>
        /// This is a code message regarding FileAccessException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia051006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 6), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia051007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding missing dll.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia051008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ShimadzuIoModule, 8), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MissingDLL]);

        /// <summary>
        /// This is a code message regarding PcTfSrmTableInfo using default spcification.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.TfSrmTableInfo, ResourceStrings.GetString(64430502)));

        /// <summary>
        /// This is a code message regarding Unsupported Event.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 2), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AnalogAnalysis, ResourceStrings.GetString(64430150)));

        /// <summary>
        /// This is a code message regarding Access.FileAccessException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia061003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ThermoRawReader, 3), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding Access.FileException.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia061004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ThermoRawReader, 4), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding GetInitStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 5));

        /// <summary>
        /// This is a code message regarding GetOpenStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 6));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia061007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.ThermoRawReader, 7), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding GetRawIonTrace.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 8));

        /// <summary>
        /// This is a code message regarding GetRawMinMaxScan.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 9));

        /// <summary>
        /// This is a code message regarding get InstrumentModelTag.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 10));

        /// <summary>
        /// This is a code message regarding GetRawSrmTableInfo.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 11));

        /// <summary>
        /// This is a code message regarding GetPrecursorMz.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 12));

        /// <summary>
        /// This is a code message regarding GetRawSegmentTime.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 13));

        /// <summary>
        /// This is a code message regarding GetRawProfileMass.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 14));

        /// <summary>
        /// This is a code message regarding GetRawCentroidDetail.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 15));

        /// <summary>
        /// This is a code message regarding GetOtherRawData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia561016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.ThermoRawReader, 16));

        /// <summary>
        /// This is a code message regarding compound detail source error.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565001 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 1), new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Error, AlroliaResultDetailCategoryTags.AnalogAnalysis, ResourceStrings.GetString(64430191)));

        /// <summary>
        /// This is a code message regarding unreading data.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia065002 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.WatersMassLynx, 2), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MultiBytesPathExtraMsg]);

        /// <summary>
        /// This is a code message regarding EvaluateConstraint.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia065003 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.WatersMassLynx, 3), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.FileCorruption]);

        /// <summary>
        /// This is a code message regarding BaseConstraint.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia065004 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.WatersMassLynx, 4), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.NoData]);

        /// <summary>
        /// This is a code message regarding GetInitStatus.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565005 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 5));

        /// <summary>
        /// This is a code message regarding CreateMassLynxSignalArray.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565006 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 6));

        /// <summary>
        /// This is a code message regarding CreateMassLynxFunctionController.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565007 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 7));

        /// <summary>
        /// This is a code message regarding GetRawChromatogramData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565008 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 8));

        /// <summary>
        /// This is a code message regarding GetRawMsElement.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565009 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 9));

        /// <summary>
        /// This is a code message regarding GetRawItem.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565010 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 10));

        /// <summary>
        /// This is a code message regarding GetRawStatisticalInfo.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565011 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 11));

        /// <summary>
        /// This is a code message regarding NotSupportedException..
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565012 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 12));

        /// <summary>
        /// This is a code message regarding CalibrationParams.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565013 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 13));

        /// <summary>
        /// This is a code message regarding GetRawLockmassExec.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565014 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 14));

        /// <summary>
        /// This is a code message regarding GetOtherRawData.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia565015 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.WatersMassLynx, 15));

        /// <summary>
        /// This is a code message regarding PcwMassLynxRawRdr.dll missing.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia065016 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.WatersMassLynx, 16), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.MissingDLL]);

        /// <summary>
        /// This is a code message regarding PcwMassLynxRawRdr.dll not found.
        /// </summary>
        private static readonly AlroliaMessageSourceEntity Alrolia065017 = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.WatersMassLynx, 17), ExceptionMessageRegistry.GetMessageByCode()[AlroliaCommonMessageCodes.ImportDllNotFound]);

        /// <summary>
        /// Each public property returns the static instance built above, so every caller shares one
        /// object per code. Property names use upper-case "ALROLIA" so they do not clash with the
        /// private fields. In every entry here, the six digits in the name match the constructor
        /// arguments. A leading 0 marks a ForUsers entry and a leading 5 marks an InternalError
        /// entry. The next two digits identify the source level and the last three give the number.
        /// For example, ALROLIA531004 is InternalError, AgilentMassHunter, number 4. When adding an
        /// entry, keep the name and the arguments in step, because callers pick entries by name and
        /// never see the arguments. All fields are initialized together on first access to any
        /// member. If any registry lookup or resource call in those initializers throws, the type
        /// fails to initialize and no entry can be read at all.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA501001 => Alrolia501001;
        public static AlroliaMessageSourceEntity ALROLIA501002 => Alrolia501002;
        public static AlroliaMessageSourceEntity ALROLIA501003 => Alrolia501003;
        public static AlroliaMessageSourceEntity ALROLIA501004 => Alrolia501004;
        public static AlroliaMessageSourceEntity ALROLIA501005 => Alrolia501005;
        public static AlroliaMessageSourceEntity ALROLIA501006 => Alrolia501006;
        public static AlroliaMessageSourceEntity ALROLIA501007 => Alrolia501007;
        public static AlroliaMessageSourceEntity ALROLIA501008 => Alrolia501008;
        public static AlroliaMessageSourceEntity ALROLIA501009 => Alrolia501009;
        public static AlroliaMessageSourceEntity ALROLIA501010 => Alrolia501010;
        public static AlroliaMessageSourceEntity ALROLIA501011 => Alrolia501011;
        public static AlroliaMessageSourceEntity ALROLIA501012 => Alrolia501012;
        public static AlroliaMessageSourceEntity ALROLIA501013 => Alrolia501013;
        public static AlroliaMessageSourceEntity ALROLIA501014 => Alrolia501014;
        /// <summary>
        /// First ForUsers entry for AlroliaCommon. This and the ForUsers entries that follow take their
        /// text from the shared registry through a common message key. Different sources therefore
        /// show the same wording while keeping distinct codes.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA001015 => Alrolia001015;
        /// <summary>
        /// This AlroliaCommon number is internal. The numbering runs across both top levels, so 15 and
        /// 17 belong to the ForUsers entries on either side of it. Do not reuse 16 under ForUsers.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA501016 => Alrolia501016;
        public static AlroliaMessageSourceEntity ALROLIA001017 => Alrolia001017;
        public static AlroliaMessageSourceEntity ALROLIA001018 => Alrolia001018;
        public static AlroliaMessageSourceEntity ALROLIA001019 => Alrolia001019;
        /// <summary>
        /// Start of the HiveConvertCommon block. Its numbering restarts at 1 because numbers are
        /// unique only within one source level. ALROLIA502002 is internal but still carries the
        /// OnlyForQual registry text.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA502001 => Alrolia502001;
        public static AlroliaMessageSourceEntity ALROLIA502002 => Alrolia502002;
        public static AlroliaMessageSourceEntity ALROLIA502003 => Alrolia502003;
        /// <summary>
        /// This is the only TelrarelHive entry; it uses the NoData text.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA013001 => Alrolia013001;
        /// <summary>
        /// TelrarelAbfV1 and TelrarelAbfV2 each have one internal entry, number 1, and one ForUsers
        /// NoData entry, number 2.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA511001 => Alrolia511001;
        public static AlroliaMessageSourceEntity ALROLIA011002 => Alrolia011002;
        public static AlroliaMessageSourceEntity ALROLIA512001 => Alrolia512001;
        public static AlroliaMessageSourceEntity ALROLIA012002 => Alrolia012002;
        /// <summary>
        /// The AgilentMassHunter entries numbered 1 to 6 are internal but carry result-detail
        /// templates. Each template has a conversion result type (Warning or Error), a category tag
        /// and a resource string. So an internal code can still produce a detail line in the
        /// conversion result. ALROLIA031014 instead wraps its own resource text rather than a registry
        /// message.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA531001 => Alrolia531001;
        public static AlroliaMessageSourceEntity ALROLIA531002 => Alrolia531002;
        public static AlroliaMessageSourceEntity ALROLIA531003 => Alrolia531003;
        public static AlroliaMessageSourceEntity ALROLIA531004 => Alrolia531004;
        public static AlroliaMessageSourceEntity ALROLIA531005 => Alrolia531005;
        public static AlroliaMessageSourceEntity ALROLIA531006 => Alrolia531006;
        public static AlroliaMessageSourceEntity ALROLIA031007 => Alrolia031007;
        public static AlroliaMessageSourceEntity ALROLIA531008 => Alrolia531008;
        public static AlroliaMessageSourceEntity ALROLIA031009 => Alrolia031009;
        public static AlroliaMessageSourceEntity ALROLIA531010 => Alrolia531010;
        public static AlroliaMessageSourceEntity ALROLIA531011 => Alrolia531011;
        public static AlroliaMessageSourceEntity ALROLIA531012 => Alrolia531012;
        public static AlroliaMessageSourceEntity ALROLIA531013 => Alrolia531013;
        public static AlroliaMessageSourceEntity ALROLIA031014 => Alrolia031014;
        public static AlroliaMessageSourceEntity ALROLIA031015 => Alrolia031015;
        /// <summary>
        /// The AgilentChemStation block starts with a ForUsers NoData entry. It then has five bare
        /// internal entries.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA032001 => Alrolia032001;
        public static AlroliaMessageSourceEntity ALROLIA532002 => Alrolia532002;
        public static AlroliaMessageSourceEntity ALROLIA532003 => Alrolia532003;
        public static AlroliaMessageSourceEntity ALROLIA532004 => Alrolia532004;
        public static AlroliaMessageSourceEntity ALROLIA532005 => Alrolia532005;
        public static AlroliaMessageSourceEntity ALROLIA532006 => Alrolia532006;
        /// <summary>
        /// The BrukerCompassXtract number 1 uses the same PrecursorNotFound category tag as
        /// ALROLIA531003, with different text. Entries 2 to 7 are all ForUsers. Two of them use the
        /// MultiBytesPathExtraMsg and OnlyForQual registry keys, and number 6 uses its own resource
        /// text.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA535001 => Alrolia535001;
        public static AlroliaMessageSourceEntity ALROLIA035002 => Alrolia035002;
        public static AlroliaMessageSourceEntity ALROLIA035003 => Alrolia035003;
        public static AlroliaMessageSourceEntity ALROLIA035004 => Alrolia035004;
        public static AlroliaMessageSourceEntity ALROLIA035005 => Alrolia035005;
        public static AlroliaMessageSourceEntity ALROLIA035006 => Alrolia035006;
        public static AlroliaMessageSourceEntity ALROLIA035007 => Alrolia035007;
        /// <summary>
        /// BrukerTims has its ForUsers entries at 4, 7, 16 and 17. The rest of its numbers are bare
        /// internal codes.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA536001 => Alrolia536001;
        public static AlroliaMessageSourceEntity ALROLIA536002 => Alrolia536002;
        public static AlroliaMessageSourceEntity ALROLIA536003 => Alrolia536003;
        public static AlroliaMessageSourceEntity ALROLIA036004 => Alrolia036004;
        public static AlroliaMessageSourceEntity ALROLIA536005 => Alrolia536005;
        public static AlroliaMessageSourceEntity ALROLIA536006 => Alrolia536006;
        public static AlroliaMessageSourceEntity ALROLIA036007 => Alrolia036007;
        public static AlroliaMessageSourceEntity ALROLIA536008 => Alrolia536008;
        public static AlroliaMessageSourceEntity ALROLIA536009 => Alrolia536009;
        public static AlroliaMessageSourceEntity ALROLIA536010 => Alrolia536010;
        public static AlroliaMessageSourceEntity ALROLIA536011 => Alrolia536011;
        public static AlroliaMessageSourceEntity ALROLIA536012 => Alrolia536012;
        public static AlroliaMessageSourceEntity ALROLIA536013 => Alrolia536013;
        public static AlroliaMessageSourceEntity ALROLIA536014 => Alrolia536014;
        public static AlroliaMessageSourceEntity ALROLIA536015 => Alrolia536015;
        public static AlroliaMessageSourceEntity ALROLIA036016 => Alrolia036016;
        public static AlroliaMessageSourceEntity ALROLIA036017 => Alrolia036017;
        /// <summary>
        /// The XmlCommon block, numbers 1 to 19, is all internal with no text or template.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA520001 => Alrolia520001;
        public static AlroliaMessageSourceEntity ALROLIA520002 => Alrolia520002;
        public static AlroliaMessageSourceEntity ALROLIA520003 => Alrolia520003;
        public static AlroliaMessageSourceEntity ALROLIA520004 => Alrolia520004;
        public static AlroliaMessageSourceEntity ALROLIA520005 => Alrolia520005;
        public static AlroliaMessageSourceEntity ALROLIA520006 => Alrolia520006;
        public static AlroliaMessageSourceEntity ALROLIA520007 => Alrolia520007;
        public static AlroliaMessageSourceEntity ALROLIA520008 => Alrolia520008;
        public static AlroliaMessageSourceEntity ALROLIA520009 => Alrolia520009;
        public static AlroliaMessageSourceEntity ALROLIA520010 => Alrolia520010;
        public static AlroliaMessageSourceEntity ALROLIA520011 => Alrolia520011;
        public static AlroliaMessageSourceEntity ALROLIA520012 => Alrolia520012;
        public static AlroliaMessageSourceEntity ALROLIA520013 => Alrolia520013;
        public static AlroliaMessageSourceEntity ALROLIA520014 => Alrolia520014;
        public static AlroliaMessageSourceEntity ALROLIA520015 => Alrolia520015;
        public static AlroliaMessageSourceEntity ALROLIA520016 => Alrolia520016;
        public static AlroliaMessageSourceEntity ALROLIA520017 => Alrolia520017;
        public static AlroliaMessageSourceEntity ALROLIA520018 => Alrolia520018;
        public static AlroliaMessageSourceEntity ALROLIA520019 => Alrolia520019;
        /// <summary>
        /// MzML number 1 is the only ForUsers entry in its block. The internal entries 2 to 24
        /// carry no text.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA022001 => Alrolia022001;
        public static AlroliaMessageSourceEntity ALROLIA522002 => Alrolia522002;
        public static AlroliaMessageSourceEntity ALROLIA522003 => Alrolia522003;
        public static AlroliaMessageSourceEntity ALROLIA522004 => Alrolia522004;
        public static AlroliaMessageSourceEntity ALROLIA522005 => Alrolia522005;
        public static AlroliaMessageSourceEntity ALROLIA522006 => Alrolia522006;
        public static AlroliaMessageSourceEntity ALROLIA522007 => Alrolia522007;
        public static AlroliaMessageSourceEntity ALROLIA522008 => Alrolia522008;
        public static AlroliaMessageSourceEntity ALROLIA522009 => Alrolia522009;
        public static AlroliaMessageSourceEntity ALROLIA522010 => Alrolia522010;
        public static AlroliaMessageSourceEntity ALROLIA522011 => Alrolia522011;
        public static AlroliaMessageSourceEntity ALROLIA522012 => Alrolia522012;
        public static AlroliaMessageSourceEntity ALROLIA522013 => Alrolia522013;
        public static AlroliaMessageSourceEntity ALROLIA522014 => Alrolia522014;
        public static AlroliaMessageSourceEntity ALROLIA522015 => Alrolia522015;
        public static AlroliaMessageSourceEntity ALROLIA522016 => Alrolia522016;
        public static AlroliaMessageSourceEntity ALROLIA522017 => Alrolia522017;
        public static AlroliaMessageSourceEntity ALROLIA522018 => Alrolia522018;
        public static AlroliaMessageSourceEntity ALROLIA522019 => Alrolia522019;
        public static AlroliaMessageSourceEntity ALROLIA522020 => Alrolia522020;
        public static AlroliaMessageSourceEntity ALROLIA522021 => Alrolia522021;
        public static AlroliaMessageSourceEntity ALROLIA522022 => Alrolia522022;
        public static AlroliaMessageSourceEntity ALROLIA522023 => Alrolia522023;
        public static AlroliaMessageSourceEntity ALROLIA522024 => Alrolia522024;
        /// <summary>
        /// In the MzXml block, numbers 1 and 2 are ForUsers, using OnlyForQual and NoData. Numbers
        /// 3 to 16 are internal.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA021001 => Alrolia021001;
        public static AlroliaMessageSourceEntity ALROLIA021002 => Alrolia021002;
        public static AlroliaMessageSourceEntity ALROLIA521003 => Alrolia521003;
        public static AlroliaMessageSourceEntity ALROLIA521004 => Alrolia521004;
        public static AlroliaMessageSourceEntity ALROLIA521005 => Alrolia521005;
        public static AlroliaMessageSourceEntity ALROLIA521006 => Alrolia521006;
        public static AlroliaMessageSourceEntity ALROLIA521007 => Alrolia521007;
        public static AlroliaMessageSourceEntity ALROLIA521008 => Alrolia521008;
        public static AlroliaMessageSourceEntity ALROLIA521009 => Alrolia521009;
        public static AlroliaMessageSourceEntity ALROLIA521010 => Alrolia521010;
        public static AlroliaMessageSourceEntity ALROLIA521011 => Alrolia521011;
        public static AlroliaMessageSourceEntity ALROLIA521012 => Alrolia521012;
        public static AlroliaMessageSourceEntity ALROLIA521013 => Alrolia521013;
        public static AlroliaMessageSourceEntity ALROLIA521014 => Alrolia521014;
        public static AlroliaMessageSourceEntity ALROLIA521015 => Alrolia521015;
        public static AlroliaMessageSourceEntity ALROLIA521016 => Alrolia521016;
        /// <summary>
        /// NetCdf mixes both levels. Numbers 10 and 12 to 15 are ForUsers, and number 10 uses
        /// MultiBytesPathExtraMsg rather than NoData.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA525001 => Alrolia525001;
        public static AlroliaMessageSourceEntity ALROLIA525002 => Alrolia525002;
        public static AlroliaMessageSourceEntity ALROLIA525003 => Alrolia525003;
        public static AlroliaMessageSourceEntity ALROLIA525004 => Alrolia525004;
        public static AlroliaMessageSourceEntity ALROLIA525005 => Alrolia525005;
        public static AlroliaMessageSourceEntity ALROLIA525006 => Alrolia525006;
        public static AlroliaMessageSourceEntity ALROLIA525007 => Alrolia525007;
        public static AlroliaMessageSourceEntity ALROLIA525008 => Alrolia525008;
        public static AlroliaMessageSourceEntity ALROLIA525009 => Alrolia525009;
        public static AlroliaMessageSourceEntity ALROLIA025010 => Alrolia025010;
        public static AlroliaMessageSourceEntity ALROLIA525011 => Alrolia525011;
        public static AlroliaMessageSourceEntity ALROLIA025012 => Alrolia025012;
        public static AlroliaMessageSourceEntity ALROLIA025013 => Alrolia025013;
        public static AlroliaMessageSourceEntity ALROLIA025014 => Alrolia025014;
        public static AlroliaMessageSourceEntity ALROLIA025015 => Alrolia025015;
        /// <summary>
        /// The SciexWiff block has templates on internal entries 1 and 2. ALROLIA041013 is a ForUsers
        /// entry that carries a result-detail template with the NoDataSample tag rather than a
        /// registry message.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA541001 => Alrolia541001;
        public static AlroliaMessageSourceEntity ALROLIA541002 => Alrolia541002;
        public static AlroliaMessageSourceEntity ALROLIA041003 => Alrolia041003;
        public static AlroliaMessageSourceEntity ALROLIA041004 => Alrolia041004;
        public static AlroliaMessageSourceEntity ALROLIA541005 => Alrolia541005;
        public static AlroliaMessageSourceEntity ALROLIA541006 => Alrolia541006;
        public static AlroliaMessageSourceEntity ALROLIA041007 => Alrolia041007;
        public static AlroliaMessageSourceEntity ALROLIA541008 => Alrolia541008;
        public static AlroliaMessageSourceEntity ALROLIA041009 => Alrolia041009;
        public static AlroliaMessageSourceEntity ALROLIA541010 => Alrolia541010;
        public static AlroliaMessageSourceEntity ALROLIA541011 => Alrolia541011;
        public static AlroliaMessageSourceEntity ALROLIA541012 => Alrolia541012;
        public static AlroliaMessageSourceEntity ALROLIA041013 => Alrolia041013;
        /// <summary>
        /// This is the only SciexWiff2 entry.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA042001 => Alrolia042001;
        /// <summary>
        /// ShimadzuIoModule numbers 1 to 5 carry templates. Number 4 is the only Information-level
        /// template in the store. Numbers 6 to 8 are ForUsers registry messages.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA551001 => Alrolia551001;
        public static AlroliaMessageSourceEntity ALROLIA551002 => Alrolia551002;
        public static AlroliaMessageSourceEntity ALROLIA551003 => Alrolia551003;
        public static AlroliaMessageSourceEntity ALROLIA551004 => Alrolia551004;
        public static AlroliaMessageSourceEntity ALROLIA551005 => Alrolia551005;
        public static AlroliaMessageSourceEntity ALROLIA051006 => Alrolia051006;
        public static AlroliaMessageSourceEntity ALROLIA051007 => Alrolia051007;
        public static AlroliaMessageSourceEntity ALROLIA051008 => Alrolia051008;
        /// <summary>
        /// In the ThermoRawReader block, numbers 3 and 4 both map to the FileCorruption text under
        /// separate codes.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA561001 => Alrolia561001;
        public static AlroliaMessageSourceEntity ALROLIA561002 => Alrolia561002;
        public static AlroliaMessageSourceEntity ALROLIA061003 => Alrolia061003;
        public static AlroliaMessageSourceEntity ALROLIA061004 => Alrolia061004;
        public static AlroliaMessageSourceEntity ALROLIA561005 => Alrolia561005;
        public static AlroliaMessageSourceEntity ALROLIA561006 => Alrolia561006;
        public static AlroliaMessageSourceEntity ALROLIA061007 => Alrolia061007;
        public static AlroliaMessageSourceEntity ALROLIA561008 => Alrolia561008;
        public static AlroliaMessageSourceEntity ALROLIA561009 => Alrolia561009;
        public static AlroliaMessageSourceEntity ALROLIA561010 => Alrolia561010;
        public static AlroliaMessageSourceEntity ALROLIA561011 => Alrolia561011;
        public static AlroliaMessageSourceEntity ALROLIA561012 => Alrolia561012;
        public static AlroliaMessageSourceEntity ALROLIA561013 => Alrolia561013;
        public static AlroliaMessageSourceEntity ALROLIA561014 => Alrolia561014;
        public static AlroliaMessageSourceEntity ALROLIA561015 => Alrolia561015;
        public static AlroliaMessageSourceEntity ALROLIA561016 => Alrolia561016;
        /// <summary>
        /// WatersMassLynx numbers 16 and 17 split the MissingDLL and ImportDllNotFound texts into
        /// separate ForUsers codes.
        /// </summary>
        public static AlroliaMessageSourceEntity ALROLIA565001 => Alrolia565001;
        public static AlroliaMessageSourceEntity ALROLIA065002 => Alrolia065002;
        public static AlroliaMessageSourceEntity ALROLIA065003 => Alrolia065003;
        public static AlroliaMessageSourceEntity ALROLIA065004 => Alrolia065004;
        public static AlroliaMessageSourceEntity ALROLIA565005 => Alrolia565005;
        public static AlroliaMessageSourceEntity ALROLIA565006 => Alrolia565006;
        public static AlroliaMessageSourceEntity ALROLIA565007 => Alrolia565007;
        public static AlroliaMessageSourceEntity ALROLIA565008 => Alrolia565008;
        public static AlroliaMessageSourceEntity ALROLIA565009 => Alrolia565009;
        public static AlroliaMessageSourceEntity ALROLIA565010 => Alrolia565010;
        public static AlroliaMessageSourceEntity ALROLIA565011 => Alrolia565011;
        public static AlroliaMessageSourceEntity ALROLIA565012 => Alrolia565012;
        public static AlroliaMessageSourceEntity ALROLIA565013 => Alrolia565013;
        public static AlroliaMessageSourceEntity ALROLIA565014 => Alrolia565014;
        public static AlroliaMessageSourceEntity ALROLIA565015 => Alrolia565015;
        public static AlroliaMessageSourceEntity ALROLIA065016 => Alrolia065016;
        public static AlroliaMessageSourceEntity ALROLIA065017 => Alrolia065017;

        // Sample property keys that the SCIEX WIFF2 reader (022 SampleConverter) writes through KnownPropertyWriter.
        public const string CoreManufacturerPname = "CoreManufacturer";
        public const string Core = "Core";
        public const string InstrumentManufacturer = "InstrumentManufacturer";
        public const string SampleId = "SampleId";
        public const string SampleName = "SampleName";
        public const string Comment = "Comment";
        public const string AcquisitionMethodFile = "AcquisitionMethodFile";
        public const string Operator = "Operator";
        public const string SampleType = "SampleType";
        public const string AnalysisDateTime = "AnalysisDateTime";
        public const string PlatePosition = "PlatePosition";
        public const string RackPosition = "RackPosition";
        public const string VialPosition = "VialPosition";
        public const string InjectionVolume = "InjectionVolume";
    }
}
