#!/usr/bin/env bash
# Builds both programs, then runs each case under Mono in a fresh temp working folder, which holds
# the install folder's files under their literal Windows names and the registry of the case.
set -u
cd "$(dirname "$0")/.."
dotnet build Program.slnx -nologo -v q || exit 1
source=$PWD/002_MonitorManageStart/src/MonitorManageStart
unstall_exe=$PWD/001_MonitorManageUnstall/src/MonitorManageUnstall/bin/Debug/net48/MonitorManageUnstall.exe
ini='C:\Program Files\HwLcdEnhancement\SetColor.ini'
icc='C:\Program Files\HwLcdEnhancement\icc\'
language='C:\Program Files\HwLcdEnhancement\Language.xml'
menu=registry/ClassesRoot/desktopbackground/shell/hwlcdenhancement
international='home/.mono/registry/CurrentUser/control panel/international'

start() { mono "$source/bin/Debug/net48/MonitorManageStart.exe"; }
lines() { printf '%s\n' "$@"; }

# The shipped SetColor.ini with IsColorEnhance=$1, CurrentBlueProtect=30 and the profile names Panel1 to Panel3.
settings() {
    sed -e "s/^IsColorEnhance=.*/IsColorEnhance=$1/" -e 's/^CurrentBlueProtect=.*/CurrentBlueProtect=30/' \
        -e 's/^DefaultICCFileName\([123]\)=$/DefaultICCFileName\1=Panel\1/' "$source/SetColor.ini" > "$ini"
}

# The desktop menu's key, its MUIVerb "old".
menu_key() { mkdir -p "$menu" && echo '<values><value name="MUIVerb" type="string">old</value></values>' > "$menu/values.xml"; }

# The user's locale $1, and the shipped Language.xml.
locale() {
    mkdir -p "$international" && cp "$source/Language.xml" "$language" &&
    echo "<values><value name=\"LocaleName\" type=\"string\">$1</value></values>" > "$international/values.xml"
}

uninstaller_resets_colour() {
    out=$(mono "$unstall_exe") &&
    [ "$out" = "$(lines EnterColorObject 'SetColor_Enhance 1' 'SetColor_Adjust 127 0' ExitColorObject)" ]
}

enhance_on_applies_settings_and_vendor_profile() {
    settings 1 && touch "${icc}Panel2_EN.icm" &&
    sed -e 's/^DeviceID=.*/DeviceID=42/' -e '/^DefaultICCFileName3=/a PanelVendorProc=2' "$ini" > expected.ini &&
    out=$(SETCOLOR_DEVICE_ID=42 SETCOLOR_PANEL_VENDOR=2 start) &&
    [ "$out" = "$(lines EnterColorObject GetDeviceID 'SetColor_Enhance 1' 'SetColor_Adjust 127 30' GetPanelVendor \
        "InstallProfile ${icc}Panel2_EN.icm" ExitColorObject)" ] &&
    diff expected.ini "$ini"
}

enhance_off_unknown_vendor_installs_first_srgb_profile() {
    settings 0 && touch "${icc}Panel1_sRGB.icm" && out=$(SETCOLOR_PANEL_VENDOR=7 start) &&
    [[ $out == *"SetColor_Enhance 0"*"InstallProfile ${icc}Panel1_sRGB.icm"* ]]
}

absent_profile_is_not_installed() {
    settings 1 && out=$(SETCOLOR_PANEL_VENDOR=1 start) && [[ $out == *GetPanelVendor* && $out != *InstallProfile* ]]
}

no_settings_only_enters_and_exits() {
    out=$(start) && [ "$out" = "$(lines EnterColorObject ExitColorObject)" ]
}

# Names match whatever their case and spaces; a missing key goes to the end of its section, a missing section to the end.
settings_file_rules() {
    printf '%s\n' '[colorenhance]' ' isColorEnhance = 1 ' '[Temperature]' 'CURRENTTEMPERATURE=90' '[BLUEPROTECT]' > "$ini" &&
    printf 'CurrentBlueProtect = 5 ' >> "$ini" && out=$(SETCOLOR_DEVICE_ID=9 SETCOLOR_PANEL_VENDOR=3 start) &&
    [[ $out == *"SetColor_Enhance 1"*"SetColor_Adjust 90 5"* ]] &&
    diff <(lines '[colorenhance]' ' isColorEnhance = 1 ' PanelVendorProc=3 '[Temperature]' CURRENTTEMPERATURE=90 \
        '[BLUEPROTECT]' 'CurrentBlueProtect = 5 ' '[DEVICEINFO]' DeviceID=9) "$ini"
}

listed_locale_names_menu() { menu_key && locale zh-CN && start > /dev/null && grep -qF '>显示器管理</value>' "$menu/values.xml"; }

unlisted_locale_names_menu_monitor_manage() {
    menu_key && locale fr-FR && start > /dev/null && grep -qF '>MonitorManage</value>' "$menu/values.xml"
}

absent_menu_key_is_not_created() { locale zh-CN && start > /dev/null && [ ! -e "$menu" ]; }

no_language_file_keeps_menu_name() {
    menu_key && locale fr-FR && rm "$language" && start > /dev/null && grep -qF '>old</value>' "$menu/values.xml"
}

passed=0 failed=0
for case in uninstaller_resets_colour enhance_on_applies_settings_and_vendor_profile \
    enhance_off_unknown_vendor_installs_first_srgb_profile absent_profile_is_not_installed \
    no_settings_only_enters_and_exits settings_file_rules listed_locale_names_menu \
    unlisted_locale_names_menu_monitor_manage absent_menu_key_is_not_created no_language_file_keeps_menu_name; do
    tmp=$(mktemp -d)
    if (cd "$tmp" && export MONO_REGISTRY_PATH=$tmp/registry HOME=$tmp/home && "$case"); then
        passed=$((passed + 1)) && echo "ok: $case"
    else
        failed=$((failed + 1)) && echo "FAILED: $case"
    fi
    rm -rf "$tmp"
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
