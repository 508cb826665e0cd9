namespace NinjaTrader.Custom {
    public partial class Resource {

        public static string ShareInternalServerError {
            get {
                return ResourceManager.GetString("ShareInternalServerError", resourceCulture);
            }
        }

        public static string ShareMailException {
            get {
                return ResourceManager.GetString("ShareMailException", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredAol {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredAol", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredComcast {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredComcast", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredGmail {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredGmail", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredICloud {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredICloud", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredManual {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredManual", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredOutlook {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredOutlook", resourceCulture);
            }
        }

        public static string ShareMailPreconfiguredYahoo {
            get {
                return ResourceManager.GetString("ShareMailPreconfiguredYahoo", resourceCulture);
            }
        }

        public static string ShareMailSendError {
            get {
                return ResourceManager.GetString("ShareMailSendError", resourceCulture);
            }
        }

        public static string ShareMailSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareMailSentSuccessfully", resourceCulture);
            }
        }

        public static string ShareNonSuccessCode {
            get {
                return ResourceManager.GetString("ShareNonSuccessCode", resourceCulture);
            }
        }

        public static string ShareNotAuthorized {
            get {
                return ResourceManager.GetString("ShareNotAuthorized", resourceCulture);
            }
        }

        public static string ShareReauthorizationRequired {
            get {
                return ResourceManager.GetString("ShareReauthorizationRequired", resourceCulture);
            }
        }

        public static string ShareReauthorizationRequiredCaption {
            get {
                return ResourceManager.GetString("ShareReauthorizationRequiredCaption", resourceCulture);
            }
        }

        public static string ShareServiceParameters {
            get {
                return ResourceManager.GetString("ShareServiceParameters", resourceCulture);
            }
        }

        public static string ShareServicePassword {
            get {
                return ResourceManager.GetString("ShareServicePassword", resourceCulture);
            }
        }

        public static string ShareServiceSignature {
            get {
                return ResourceManager.GetString("ShareServiceSignature", resourceCulture);
            }
        }

        public static string ShareServiceUserName {
            get {
                return ResourceManager.GetString("ShareServiceUserName", resourceCulture);
            }
        }

        public static string ShareSlackApiError {
            get {
                return ResourceManager.GetString("ShareSlackApiError", resourceCulture);
            }
        }

        public static string ShareSlackBotToken {
            get {
                return ResourceManager.GetString("ShareSlackBotToken", resourceCulture);
            }
        }

        public static string ShareSlackBotTokenDescription {
            get {
                return ResourceManager.GetString("ShareSlackBotTokenDescription", resourceCulture);
            }
        }

        public static string ShareSlackChannel {
            get {
                return ResourceManager.GetString("ShareSlackChannel", resourceCulture);
            }
        }

        public static string ShareSlackChannelDescription {
            get {
                return ResourceManager.GetString("ShareSlackChannelDescription", resourceCulture);
            }
        }

        public static string ShareSlackConnected {
            get {
                return ResourceManager.GetString("ShareSlackConnected", resourceCulture);
            }
        }

        public static string ShareSlackConnectError {
            get {
                return ResourceManager.GetString("ShareSlackConnectError", resourceCulture);
            }
        }

        public static string ShareSlackNoChannel {
            get {
                return ResourceManager.GetString("ShareSlackNoChannel", resourceCulture);
            }
        }

        public static string ShareSlackNoToken {
            get {
                return ResourceManager.GetString("ShareSlackNoToken", resourceCulture);
            }
        }

        public static string ShareSlackSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareSlackSentSuccessfully", resourceCulture);
            }
        }

        public static string ShareSlackUploadError {
            get {
                return ResourceManager.GetString("ShareSlackUploadError", resourceCulture);
            }
        }

        public static string ShareSlackWorkspaceName {
            get {
                return ResourceManager.GetString("ShareSlackWorkspaceName", resourceCulture);
            }
        }

        public static string ShareStockTwitsNoAccount {
            get {
                return ResourceManager.GetString("ShareStockTwitsNoAccount", resourceCulture);
            }
        }

        public static string ShareStockTwitsSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareStockTwitsSentSuccessfully", resourceCulture);
            }
        }

        public static string ShareTelegramApiError {
            get {
                return ResourceManager.GetString("ShareTelegramApiError", resourceCulture);
            }
        }

        public static string ShareTelegramBotName {
            get {
                return ResourceManager.GetString("ShareTelegramBotName", resourceCulture);
            }
        }

        public static string ShareTelegramBotToken {
            get {
                return ResourceManager.GetString("ShareTelegramBotToken", resourceCulture);
            }
        }

        public static string ShareTelegramBotTokenDescription {
            get {
                return ResourceManager.GetString("ShareTelegramBotTokenDescription", resourceCulture);
            }
        }

        public static string ShareTelegramChatError {
            get {
                return ResourceManager.GetString("ShareTelegramChatError", resourceCulture);
            }
        }

        public static string ShareTelegramChatId {
            get {
                return ResourceManager.GetString("ShareTelegramChatId", resourceCulture);
            }
        }

        public static string ShareTelegramChatIdDescription {
            get {
                return ResourceManager.GetString("ShareTelegramChatIdDescription", resourceCulture);
            }
        }

        public static string ShareTelegramConnected {
            get {
                return ResourceManager.GetString("ShareTelegramConnected", resourceCulture);
            }
        }

        public static string ShareTelegramConnectError {
            get {
                return ResourceManager.GetString("ShareTelegramConnectError", resourceCulture);
            }
        }

        public static string ShareTelegramNoChatId {
            get {
                return ResourceManager.GetString("ShareTelegramNoChatId", resourceCulture);
            }
        }

        public static string ShareTelegramNoToken {
            get {
                return ResourceManager.GetString("ShareTelegramNoToken", resourceCulture);
            }
        }

        public static string ShareTelegramSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareTelegramSentSuccessfully", resourceCulture);
            }
        }

        public static string ShareTextMessageEmail {
            get {
                return ResourceManager.GetString("ShareTextMessageEmail", resourceCulture);
            }
        }

        public static string ShareTextMessageEmailRequired {
            get {
                return ResourceManager.GetString("ShareTextMessageEmailRequired", resourceCulture);
            }
        }

        public static string ShareTextMessageErrorOnShare {
            get {
                return ResourceManager.GetString("ShareTextMessageErrorOnShare", resourceCulture);
            }
        }

        public static string ShareTextMessageMmsAddress {
            get {
                return ResourceManager.GetString("ShareTextMessageMmsAddress", resourceCulture);
            }
        }

        public static string ShareTextMessageName {
            get {
                return ResourceManager.GetString("ShareTextMessageName", resourceCulture);
            }
        }

        public static string ShareTextMessagePhoneNumber {
            get {
                return ResourceManager.GetString("ShareTextMessagePhoneNumber", resourceCulture);
            }
        }

        public static string ShareTextMessagePreconfiguredManual {
            get {
                return ResourceManager.GetString("ShareTextMessagePreconfiguredManual", resourceCulture);
            }
        }

        public static string ShareTextMessagePreconfiguredSprint {
            get {
                return ResourceManager.GetString("ShareTextMessagePreconfiguredSprint", resourceCulture);
            }
        }

        public static string ShareTextMessagePreconfiguredTMobile {
            get {
                return ResourceManager.GetString("ShareTextMessagePreconfiguredTMobile", resourceCulture);
            }
        }

        public static string ShareTextMessagePreconfiguredVerizon {
            get {
                return ResourceManager.GetString("ShareTextMessagePreconfiguredVerizon", resourceCulture);
            }
        }

        public static string ShareTextMessageSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareTextMessageSentSuccessfully", resourceCulture);
            }
        }

        public static string ShareTextMessageSmsAddress {
            get {
                return ResourceManager.GetString("ShareTextMessageSmsAddress", resourceCulture);
            }
        }

        public static string ShareTooManyRequests {
            get {
                return ResourceManager.GetString("ShareTooManyRequests", resourceCulture);
            }
        }

        public static string ShareTwitterSentSuccessfully {
            get {
                return ResourceManager.GetString("ShareTwitterSentSuccessfully", resourceCulture);
            }
        }

        public static string ShowAskLine {
            get {
                return ResourceManager.GetString("ShowAskLine", resourceCulture);
            }
        }

        public static string ShowBidLine {
            get {
                return ResourceManager.GetString("ShowBidLine", resourceCulture);
            }
        }

        public static string ShowClose {
            get {
                return ResourceManager.GetString("ShowClose", resourceCulture);
            }
        }

        public static string ShowHigh {
            get {
                return ResourceManager.GetString("ShowHigh", resourceCulture);
            }
        }

        public static string ShowLastLine {
            get {
                return ResourceManager.GetString("ShowLastLine", resourceCulture);
            }
        }

        public static string ShowLow {
            get {
                return ResourceManager.GetString("ShowLow", resourceCulture);
            }
        }

        public static string ShowOpen {
            get {
                return ResourceManager.GetString("ShowOpen", resourceCulture);
            }
        }

        public static string ShowPatternCount {
            get {
                return ResourceManager.GetString("ShowPatternCount", resourceCulture);
            }
        }

        public static string ShowPatternCountDescription {
            get {
                return ResourceManager.GetString("ShowPatternCountDescription", resourceCulture);
            }
        }

        public static string ShowPercent {
            get {
                return ResourceManager.GetString("ShowPercent", resourceCulture);
            }
        }

        public static string SignalPeriod {
            get {
                return ResourceManager.GetString("SignalPeriod", resourceCulture);
            }
        }

        public static string SlackServiceName {
            get {
                return ResourceManager.GetString("SlackServiceName", resourceCulture);
            }
        }

        public static string Slow {
            get {
                return ResourceManager.GetString("Slow", resourceCulture);
            }
        }

        public static string SlowLimit {
            get {
                return ResourceManager.GetString("SlowLimit", resourceCulture);
            }
        }

        public static string SlowPeriod {
            get {
                return ResourceManager.GetString("SlowPeriod", resourceCulture);
            }
        }

        public static string SmallAreaColor {
            get {
                return ResourceManager.GetString("SmallAreaColor", resourceCulture);
            }
        }

        public static string Smooth {
            get {
                return ResourceManager.GetString("Smooth", resourceCulture);
            }
        }

        public static string Smoothing {
            get {
                return ResourceManager.GetString("Smoothing", resourceCulture);
            }
        }

        public static string StochasticsD {
            get {
                return ResourceManager.GetString("StochasticsD", resourceCulture);
            }
        }

        public static string StochasticsK {
            get {
                return ResourceManager.GetString("StochasticsK", resourceCulture);
            }
        }

        public static string StockTwitsSentiment {
            get {
                return ResourceManager.GetString("StockTwitsSentiment", resourceCulture);
            }
        }

        public static string StockTwitsSentimentDescription {
            get {
                return ResourceManager.GetString("StockTwitsSentimentDescription", resourceCulture);
            }
        }

        public static string StockTwitsServiceName {
            get {
                return ResourceManager.GetString("StockTwitsServiceName", resourceCulture);
            }
        }

        public static string StockTwitsSignature {
            get {
                return ResourceManager.GetString("StockTwitsSignature", resourceCulture);
            }
        }

        public static string Strength {
            get {
                return ResourceManager.GetString("Strength", resourceCulture);
            }
        }

        public static string SumPeriod {
            get {
                return ResourceManager.GetString("SumPeriod", resourceCulture);
            }
        }

        public static string SuperDomColumnException {
            get {
                return ResourceManager.GetString("SuperDomColumnException", resourceCulture);
            }
        }

        public static string SwingHigh {
            get {
                return ResourceManager.GetString("SwingHigh", resourceCulture);
            }
        }

        public static string SwingLow {
            get {
                return ResourceManager.GetString("SwingLow", resourceCulture);
            }
        }

        public static string SwingSwingHighBarBarsAgoGreaterEqual {
            get {
                return ResourceManager.GetString("SwingSwingHighBarBarsAgoGreaterEqual", resourceCulture);
            }
        }

        public static string SwingSwingHighBarBarsAgoOutOfRange {
            get {
                return ResourceManager.GetString("SwingSwingHighBarBarsAgoOutOfRange", resourceCulture);
            }
        }

        public static string SwingSwingHighBarInstanceGreaterEqual {
            get {
                return ResourceManager.GetString("SwingSwingHighBarInstanceGreaterEqual", resourceCulture);
            }
        }

        public static string SwingSwingLowBarBarsAgoGreaterEqual {
            get {
                return ResourceManager.GetString("SwingSwingLowBarBarsAgoGreaterEqual", resourceCulture);
            }
        }

        public static string SwingSwingLowBarBarsAgoOutOfRange {
            get {
                return ResourceManager.GetString("SwingSwingLowBarBarsAgoOutOfRange", resourceCulture);
            }
        }

        public static string SwingSwingLowBarInstanceGreaterEqual {
            get {
                return ResourceManager.GetString("SwingSwingLowBarInstanceGreaterEqual", resourceCulture);
            }
        }

        public static string TCount {
            get {
                return ResourceManager.GetString("TCount", resourceCulture);
            }
        }

        public static string TelegramServiceName {
            get {
                return ResourceManager.GetString("TelegramServiceName", resourceCulture);
            }
        }

        public static string TextColor {
            get {
                return ResourceManager.GetString("TextColor", resourceCulture);
            }
        }

        public static string TextFont {
            get {
                return ResourceManager.GetString("TextFont", resourceCulture);
            }
        }

        public static string TextFontDescription {
            get {
                return ResourceManager.GetString("TextFontDescription", resourceCulture);
            }
        }

        public static string TextPosition_BottomLeft {
            get {
                return ResourceManager.GetString("TextPosition_BottomLeft", resourceCulture);
            }
        }

        public static string TextPosition_BottomRight {
            get {
                return ResourceManager.GetString("TextPosition_BottomRight", resourceCulture);
            }
        }

        public static string TextPosition_Center {
            get {
                return ResourceManager.GetString("TextPosition_Center", resourceCulture);
            }
        }

        public static string TextPosition_TopLeft {
            get {
                return ResourceManager.GetString("TextPosition_TopLeft", resourceCulture);
            }
        }

        public static string TextPosition_TopRight {
            get {
                return ResourceManager.GetString("TextPosition_TopRight", resourceCulture);
            }
        }

        public static string TextPositionFine_BottomLeft {
            get {
                return ResourceManager.GetString("TextPositionFine_BottomLeft", resourceCulture);
            }
        }

        public static string TextPositionFine_BottomMiddle {
            get {
                return ResourceManager.GetString("TextPositionFine_BottomMiddle", resourceCulture);
            }
        }

        public static string TextPositionFine_BottomRight {
            get {
                return ResourceManager.GetString("TextPositionFine_BottomRight", resourceCulture);
            }
        }

        public static string TextPositionFine_MiddleLeft {
            get {
                return ResourceManager.GetString("TextPositionFine_MiddleLeft", resourceCulture);
            }
        }

        public static string TextPositionFine_MiddleRight {
            get {
                return ResourceManager.GetString("TextPositionFine_MiddleRight", resourceCulture);
            }
        }

        public static string TextPositionFine_TopLeft {
            get {
                return ResourceManager.GetString("TextPositionFine_TopLeft", resourceCulture);
            }
        }

        public static string TextPositionFine_TopMiddle {
            get {
                return ResourceManager.GetString("TextPositionFine_TopMiddle", resourceCulture);
            }
        }

        public static string TextPositionFine_TopRight {
            get {
                return ResourceManager.GetString("TextPositionFine_TopRight", resourceCulture);
            }
        }

        public static string TickCounterBarError {
            get {
                return ResourceManager.GetString("TickCounterBarError", resourceCulture);
            }
        }

        public static string TickCounterTickCount {
            get {
                return ResourceManager.GetString("TickCounterTickCount", resourceCulture);
            }
        }

        public static string TickCounterTicksRemaining {
            get {
                return ResourceManager.GetString("TickCounterTicksRemaining", resourceCulture);
            }
        }

        public static string TrendLinesCurrentTrendLine {
            get {
                return ResourceManager.GetString("TrendLinesCurrentTrendLine", resourceCulture);
            }
        }

        public static string TrendLinesNotVisible {
            get {
                return ResourceManager.GetString("TrendLinesNotVisible", resourceCulture);
            }
        }

        public static string TrendLinesTrendLineBroken {
            get {
                return ResourceManager.GetString("TrendLinesTrendLineBroken", resourceCulture);
            }
        }

        public static string TrendLinesTrendLineHigh {
            get {
                return ResourceManager.GetString("TrendLinesTrendLineHigh", resourceCulture);
            }
        }

        public static string TrendLinesTrendLineLow {
            get {
                return ResourceManager.GetString("TrendLinesTrendLineLow", resourceCulture);
            }
        }

        public static string TrendStrength {
            get {
                return ResourceManager.GetString("TrendStrength", resourceCulture);
            }
        }

        public static string TrendStrengthDescription {
            get {
                return ResourceManager.GetString("TrendStrengthDescription", resourceCulture);
            }
        }

        public static string TRIXSignal {
            get {
                return ResourceManager.GetString("TRIXSignal", resourceCulture);
            }
        }

        public static string TwitterAuthHeader {
            get {
                return ResourceManager.GetString("TwitterAuthHeader", resourceCulture);
            }
        }

        public static string TwitterAuthText1 {
            get {
                return ResourceManager.GetString("TwitterAuthText1", resourceCulture);
            }
        }

        public static string TwitterAuthText2 {
            get {
                return ResourceManager.GetString("TwitterAuthText2", resourceCulture);
            }
        }

        public static string TwitterServiceName {
            get {
                return ResourceManager.GetString("TwitterServiceName", resourceCulture);
            }
        }

        public static string TwitterSignature {
            get {
                return ResourceManager.GetString("TwitterSignature", resourceCulture);
            }
        }

        public static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }

        public static string UpBarColor {
            get {
                return ResourceManager.GetString("UpBarColor", resourceCulture);
            }
        }

        public static string UseHighLow {
            get {
                return ResourceManager.GetString("UseHighLow", resourceCulture);
            }
        }

        public static string UserDefinedClose {
            get {
                return ResourceManager.GetString("UserDefinedClose", resourceCulture);
            }
        }

        public static string UserDefinedHigh {
            get {
                return ResourceManager.GetString("UserDefinedHigh", resourceCulture);
            }
        }

        public static string UserDefinedLow {
            get {
                return ResourceManager.GetString("UserDefinedLow", resourceCulture);
            }
        }

        public static string VFactor {
            get {
                return ResourceManager.GetString("VFactor", resourceCulture);
            }
        }

        public static string VolatilityPeriod {
            get {
                return ResourceManager.GetString("VolatilityPeriod", resourceCulture);
            }
        }

        public static string VolumeCounterBarError {
            get {
                return ResourceManager.GetString("VolumeCounterBarError", resourceCulture);
            }
        }

        public static string VolumeCounterVolumeCount {
            get {
                return ResourceManager.GetString("VolumeCounterVolumeCount", resourceCulture);
            }
        }

        public static string VolumeCounterVolumeRemaining {
            get {
                return ResourceManager.GetString("VolumeCounterVolumeRemaining", resourceCulture);
            }
        }

        public static string VolumeDivisor {
            get {
                return ResourceManager.GetString("VolumeDivisor", resourceCulture);
            }
        }

        public static string VolumeDown {
            get {
                return ResourceManager.GetString("VolumeDown", resourceCulture);
            }
        }

        public static string VolumeDownColor {
            get {
                return ResourceManager.GetString("VolumeDownColor", resourceCulture);
            }
        }

        public static string VolumeNeutralColor {
            get {
                return ResourceManager.GetString("VolumeNeutralColor", resourceCulture);
            }
        }

        public static string VolumeType_BuySell {
            get {
                return ResourceManager.GetString("VolumeType_BuySell", resourceCulture);
            }
        }

        public static string VolumeType_Standard {
            get {
                return ResourceManager.GetString("VolumeType_Standard", resourceCulture);
            }
        }

        public static string VolumeUp {
            get {
                return ResourceManager.GetString("VolumeUp", resourceCulture);
            }
        }

        public static string VolumeUpColor {
            get {
                return ResourceManager.GetString("VolumeUpColor", resourceCulture);
            }
        }

        public static string VOLVolume {
            get {
                return ResourceManager.GetString("VOLVolume", resourceCulture);
            }
        }

        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }

        public static string WilliamsPercentR {
            get {
                return ResourceManager.GetString("WilliamsPercentR", resourceCulture);
            }
        }

        public static string ZigZagDeviationValueError {
            get {
                return ResourceManager.GetString("ZigZagDeviationValueError", resourceCulture);
            }
        }

        public static string ZigZagHighBarBarsAgoOutOfRange {
            get {
                return ResourceManager.GetString("ZigZagHighBarBarsAgoOutOfRange", resourceCulture);
            }
        }

        public static string ZigZagHighBarInstanceGreaterEqual {
            get {
                return ResourceManager.GetString("ZigZagHighBarInstanceGreaterEqual", resourceCulture);
            }
        }

        public static string ZigZagLowBarBarsAgoOutOfRange {
            get {
                return ResourceManager.GetString("ZigZagLowBarBarsAgoOutOfRange", resourceCulture);
            }
        }

        public static string ZigZagLowBarInstanceGreaterEqual {
            get {
                return ResourceManager.GetString("ZigZagLowBarInstanceGreaterEqual", resourceCulture);
            }
        }

        public static string ZigZigHighBarBarsAgoGreaterEqual {
            get {
                return ResourceManager.GetString("ZigZigHighBarBarsAgoGreaterEqual", resourceCulture);
            }
        }

        public static string ZigZigLowBarBarsAgoGreaterEqual {
            get {
                return ResourceManager.GetString("ZigZigLowBarBarsAgoGreaterEqual", resourceCulture);
            }
        }
    }
}
