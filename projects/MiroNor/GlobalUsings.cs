// Names that newer .NET added and that clash with the project's own.
global using NotNullAttribute = MiroNor.Common.Annotations.NotNullAttribute;
global using ITimer = MiroNor.Common.Timing.ITimer;
