# Stand-in for the Microsoft App-V client's PowerShell module (AppvClient), which only exists on Windows with the App-V client.
# It has the cmdlets and parameters that AppV Self Service calls. Add reads the real .appv (AppXManifest.xml) or .appg file;
# the client's state (its packages and connection groups) lives in the JSON file named by $env:APPV_CLIENT_STATE.
# Configuration files are not copied into a catalog: a package keeps the paths it was added and published with.
# A switch is taken as given when it is named: the callers' Parameters.Add("Global") binds a script function's switch as $null.

if (-not ('AppvClientStub.AppvClientPackage' -as [type])) {
    Add-Type -TypeDefinition @'
namespace AppvClientStub
{
    public class AppvClientPackage
    {
        public string Name { get; set; }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string Version { get; set; }
        public bool IsPublishedToUser { get; set; }
        public bool IsPublishedGlobally { get; set; }
        public bool InUse { get; set; }
        public ulong PackageSize { get; set; }
        public uint PercentLoaded { get; set; }
        public bool IsLoading { get; set; }
        public bool HasAssetIntelligence { get; set; }
        public string Path { get; set; }
        public string DeploymentConfigurationPath { get; set; }
        public string UserConfigurationPath { get; set; }

        public string GetDynamicDeploymentConfigurationPath()
        {
            return DeploymentConfigurationPath ?? "";
        }

        // a user configuration is only given when publishing to the user
        public string GetDynamicUserConfigurationPath(bool global)
        {
            return global ? "" : (UserConfigurationPath ?? "");
        }
    }
}
'@
}

function Get-StatePath {
    if ($env:APPV_CLIENT_STATE) { return $env:APPV_CLIENT_STATE }
    return (Join-Path ([System.IO.Path]::GetTempPath()) 'AppvClientState.json')
}

function Read-State {
    $state = [pscustomobject]@{ Packages = [System.Collections.Generic.List[object]]::new(); Groups = [System.Collections.Generic.List[object]]::new() }
    $file = Get-StatePath
    if (Test-Path -LiteralPath $file) {
        $saved = Get-Content -LiteralPath $file -Raw | ConvertFrom-Json
        foreach ($p in @($saved.Packages)) {
            if ($null -eq $p) { continue }
            $package = [AppvClientStub.AppvClientPackage]::new()
            foreach ($property in $p.PSObject.Properties) { $package.($property.Name) = $property.Value }
            $state.Packages.Add($package)
        }
        foreach ($g in @($saved.Groups)) { if ($null -ne $g) { $state.Groups.Add($g) } }
    }
    return $state
}

function Save-State($state) {
    ConvertTo-Json -InputObject $state -Depth 5 | Set-Content -LiteralPath (Get-StatePath)
}

# a package store is a share, a folder or a web folder
function Read-SourceBytes([string]$Path) {
    if ($Path -match '^https?://') {
        $client = [System.Net.Http.HttpClient]::new()
        try { return $client.GetByteArrayAsync($Path.Replace('\', '/')).GetAwaiter().GetResult() } finally { $client.Dispose() }
    }
    return [System.IO.File]::ReadAllBytes($Path)
}

function Get-AppvClientPackage {
    param([switch]$All)
    (Read-State).Packages
}

function Add-AppvClientPackage {
    param([Parameter(Mandatory)][string]$Path, [string]$DynamicDeploymentConfiguration)
    $bytes = Read-SourceBytes $Path
    $zip = [System.IO.Compression.ZipArchive]::new([System.IO.MemoryStream]::new($bytes))
    try {
        $entry = $zip.GetEntry('AppXManifest.xml')
        if ($null -eq $entry) { throw "$Path is not an App-V package: it has no AppXManifest.xml" }
        $reader = [System.IO.StreamReader]::new($entry.Open())
        try { [xml]$manifest = $reader.ReadToEnd() } finally { $reader.Dispose() }
        $size = 0
        foreach ($e in $zip.Entries) { $size += $e.Length }
    }
    finally { $zip.Dispose() }

    $identity = $manifest.GetElementsByTagName('Identity')[0]
    $state = Read-State
    $package = $state.Packages | Where-Object { $_.PackageId -eq $identity.GetAttribute('appv:PackageId') -and $_.VersionId -eq $identity.GetAttribute('appv:VersionId') }
    if ($null -eq $package) {
        $package = [AppvClientStub.AppvClientPackage]::new()
        $package.Name = $manifest.GetElementsByTagName('DisplayName')[0].InnerText
        $package.PackageId = $identity.GetAttribute('appv:PackageId')
        $package.VersionId = $identity.GetAttribute('appv:VersionId')
        $package.Version = $identity.GetAttribute('Version')
        $package.PackageSize = $size
        $package.Path = $Path
        $state.Packages.Add($package)
    }
    if ($DynamicDeploymentConfiguration) { $package.DeploymentConfigurationPath = $DynamicDeploymentConfiguration }
    Save-State $state
    $package
}

function Find-StatePackage($state, [string]$PackageId, [string]$VersionId) {
    $package = $state.Packages | Where-Object { $_.PackageId -eq $PackageId -and $_.VersionId -eq $VersionId }
    if ($null -eq $package) { throw "No package with PackageId $PackageId and VersionId $VersionId is on this client." }
    $package
}

function Publish-AppvClientPackage {
    param([Parameter(Mandatory, ValueFromPipeline)]$Package, [switch]$Global, [string]$DynamicUserConfigurationPath)
    process {
        $state = Read-State
        $p = Find-StatePackage $state $Package.PackageId $Package.VersionId
        if ($PSBoundParameters.ContainsKey('Global')) { $p.IsPublishedGlobally = $true } else { $p.IsPublishedToUser = $true }
        if ($DynamicUserConfigurationPath) { $p.UserConfigurationPath = $DynamicUserConfigurationPath }
        Save-State $state
        $p
    }
}

function UnPublish-AppvClientPackage {
    param([Parameter(Mandatory)][string]$PackageId, [Parameter(Mandatory)][string]$VersionId, [switch]$Global)
    $state = Read-State
    $p = Find-StatePackage $state $PackageId $VersionId
    if ($PSBoundParameters.ContainsKey('Global')) { $p.IsPublishedGlobally = $false } else { $p.IsPublishedToUser = $false }
    Save-State $state
    $p
}

function Remove-AppvClientPackage {
    param([Parameter(Mandatory, ValueFromPipeline)]$Package)
    process {
        $state = Read-State
        $p = Find-StatePackage $state $Package.PackageId $Package.VersionId
        [void]$state.Packages.Remove($p)
        Save-State $state
    }
}

function Get-AppvClientConnectionGroup {
    param([switch]$All, [string]$GroupId, [string]$VersionId)
    (Read-State).Groups | Where-Object { (-not $GroupId -or $_.GroupId -eq $GroupId) -and (-not $VersionId -or $_.VersionId -eq $VersionId) }
}

function Add-AppvClientConnectionGroup {
    param([Parameter(Mandatory)][string]$Path)
    $bytes = Read-SourceBytes $Path
    $reader = [System.IO.StreamReader]::new([System.IO.MemoryStream]::new($bytes))
    try { [xml]$appg = $reader.ReadToEnd() } finally { $reader.Dispose() }
    $element = $appg.DocumentElement
    $state = Read-State
    $group = $state.Groups | Where-Object { $_.GroupId -eq $element.GetAttribute('AppConnectionGroupId') -and $_.VersionId -eq $element.GetAttribute('VersionId') }
    if ($null -eq $group) {
        $group = [pscustomobject]@{
            Name = $element.GetAttribute('DisplayName'); GroupId = $element.GetAttribute('AppConnectionGroupId')
            VersionId = $element.GetAttribute('VersionId'); Priority = [int]$element.GetAttribute('Priority')
            IsEnabledToUser = $false; IsEnabledGlobally = $false; InUse = $false; InUseByCurrentUser = $false
            Packages = @($appg.GetElementsByTagName('Package') | ForEach-Object { [pscustomobject]@{ PackageId = $_.GetAttribute('PackageId'); VersionId = $_.GetAttribute('VersionId') } })
        }
        $state.Groups.Add($group)
        Save-State $state
    }
    $group
}

function Set-GroupEnabled([string]$GroupId, [string]$VersionId, [bool]$Global, [bool]$Enabled) {
    $state = Read-State
    $group = $state.Groups | Where-Object { $_.GroupId -eq $GroupId -and $_.VersionId -eq $VersionId }
    if ($null -eq $group) { throw "No connection group with GroupId $GroupId and VersionId $VersionId is on this client." }
    if ($Global) { $group.IsEnabledGlobally = $Enabled } else { $group.IsEnabledToUser = $Enabled }
    Save-State $state
    $group
}

function Enable-AppvClientConnectionGroup {
    param([Parameter(Mandatory, ValueFromPipeline)]$ConnectionGroup, [switch]$Global)
    process { Set-GroupEnabled $ConnectionGroup.GroupId $ConnectionGroup.VersionId ($PSBoundParameters.ContainsKey('Global')) $true }
}

function Disable-AppvClientConnectionGroup {
    param([Parameter(Mandatory)][string]$GroupId, [Parameter(Mandatory)][string]$VersionId, [switch]$Global)
    Set-GroupEnabled $GroupId $VersionId ($PSBoundParameters.ContainsKey('Global')) $false
}

Export-ModuleMember -Function Get-AppvClientPackage, Add-AppvClientPackage, Publish-AppvClientPackage, UnPublish-AppvClientPackage, Remove-AppvClientPackage, Get-AppvClientConnectionGroup, Add-AppvClientConnectionGroup, Enable-AppvClientConnectionGroup, Disable-AppvClientConnectionGroup
