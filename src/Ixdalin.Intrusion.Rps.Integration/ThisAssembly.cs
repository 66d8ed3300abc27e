using System;

/// <summary>
/// Provides information about the current assembly.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.4.216.537")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
static class ThisAssembly
{
    /// <summary>
    /// The build configuration of this assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The file version for this assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "4.0.5.63022";
    /// <summary>
    /// The informational version for this assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "4.0.5+2ef63cc651";
    /// <summary>
    /// The name of the assembly.
    /// </summary>
    internal const string AssemblyName = "Ixdalin.Intrusion.Rps.Integration";
    /// <summary>
    /// The title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "Ixdalin.Intrusion.Rps.Integration";
    /// <summary>
    /// The version for this assembly.
    /// </summary>
    internal const string AssemblyVersion = "4.0.5.63022";
    /// <summary>
    /// The commit id associated with the current build.
    /// </summary>
    internal const string GitCommitId = "2ef63cc651c64d613fc9077187729b02ba7aedbe";
    /// <summary>
    /// The commit date for the most recent commit.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637704844380000000, DateTimeKind.Utc);
    /// <summary>
    /// Gets a value indicating whether this build is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Gets a value indicating whether the source code during the build was associated with a public release.
    /// </summary>
    internal const bool IsPublicRelease = false;
    /// <summary>
    /// The namespace prefix of the project.
    /// </summary>
    internal const string RootNamespace = "Ixdalin.Intrusion.Rps.Integration";
}
