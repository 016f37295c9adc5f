# Cria o atalho "CynoMex" na Área de Trabalho, apontando para a pasta instalada
$desktop = [Environment]::GetFolderPath('Desktop', 'Create')
$url = [Uri]::new($PSScriptRoot).AbsoluteUri
Set-Content -Path (Join-Path $desktop 'CynoMex.url') -Value "[InternetShortcut]`r`nURL=$url"
