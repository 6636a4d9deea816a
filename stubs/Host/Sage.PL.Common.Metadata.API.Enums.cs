// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.Common.Metadata.API.Enums;

public enum MessageSeverity { Information, Warning, Error }

public enum MessagesSortOrder { BySeverity }
