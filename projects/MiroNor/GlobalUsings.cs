// Names that newer .NET added and that clash with the project's own (see shared/PLAN.md, Conventions).
global using NotNullAttribute = MiroNor.Common.Annotations.NotNullAttribute;
global using ITimer = MiroNor.Common.Timing.ITimer;
