#!/bin/bash
# Testes de ponta a ponta: compila e executa o Program.exe sob Xvfb, como um usuário faria.
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q Program.csproj || exit 1
TOOLS=$HOME/.dotnet/tools
export DISPLAY=:$((90 + RANDOM % 100)) MONO_IOMAP=all
Xvfb $DISPLAY -screen 0 1024x768x24 >/dev/null 2>&1 & XVFB=$!
trap 'kill $XVFB' EXIT
sleep 1
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass+1)); else echo "FAIL: $1"; fail=$((fail+1)); fi; }
alive() { ps -o stat= -p $1 | grep -q '^[^Z]'; }
novo_home() { H=$(mktemp -d); mkdir $H/tmp; A=$H/.local/share/Garrovik/CynoMex/App; }
# Executa o instalador no HOME $H, espera a caixa "CynoMex" e tecla Enter; falha se a caixa não aparece
instalar() {
  HOME=$H TMPDIR=$H/tmp PATH="$PWD/stubs:$TOOLS:$PATH" timeout 120 mono bin/Debug/net48/Program.exe & local pid=$!
  timeout 90 xdotool search --sync --name '^CynoMex$' >/dev/null; local caixa=$?
  sleep 1; xdotool key Return; wait $pid; return $caixa
}

# 1. Instalação nova
novo_home
check "nova: caixa" instalar
check "nova: instalar.ps1 na pasta App" '[ -f $A/instalar.ps1 ]'
check "nova: atalho aponta para App" 'grep -qx "URL=file://$A" <(tr -d "\r" < $H/Desktop/CynoMex.url)'
check "nova: zip temporário apagado" '! ls $H/tmp/BrividorInstall_* 2>/dev/null'

# 2. Reinstalação com o app em execução
cp "$(command -v node)" $A/node; echo antigo > $A/instalar.ps1
$A/node -e 'setInterval(()=>{},1e3)' & DENTRO=$!
node -e 'setInterval(()=>{},1e3)' & FORA=$!
sleep 1
check "reinstalação: caixa" instalar
check "reinstalação: node da pasta App encerrado" '! alive $DENTRO'
check "reinstalação: outro node continua" 'alive $FORA'
check "reinstalação: instalar.ps1 sobrescrito" 'cmp -s $A/instalar.ps1 payload/instalar.ps1'
kill $DENTRO $FORA 2>/dev/null

# 3. Um arquivo comum no lugar da pasta App
novo_home
mkdir -p $(dirname $A); touch $A
check "erro: caixa" instalar
check "erro: sem atalho" '[ ! -e $H/Desktop/CynoMex.url ]'

echo "$pass passed, $fail failed"
[ $fail -eq 0 ]
