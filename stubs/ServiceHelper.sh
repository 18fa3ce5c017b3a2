#!/bin/sh
# Stand-in for DSA's user-session helper, which the service starts to act in the signed-in user's
# session. It does the plain part of each verb; the service reads its exit code.
case "$1" in
    openfolder)
        mkdir -p "$2" && echo "ServiceHelper: opened folder $2" ;;
    openfolderdialog)
        echo "ServiceHelper: showed the folder dialog" ;;
    updatetraylanguage)
        # Exits with the UserLanguage number of the system language
        case "${LANG%%.*}" in
            fr*) exit 1 ;; de*) exit 2 ;; es*) exit 3 ;; id*) exit 4 ;; pt_BR) exit 5 ;; ja*) exit 6 ;;
            th*) exit 7 ;; vi*) exit 8 ;; ko*) exit 9 ;; zh_TW) exit 11 ;; zh*) exit 10 ;; *) exit 0 ;;
        esac ;;
    openicip)
        # Windows' helper exits with the consent program's process id; a Linux exit code holds only
        # 8 bits, so the consent program runs in this process and the service waits for it here.
        exec "$2" ;;
    *)
        echo "ServiceHelper: unknown verb $1" >&2
        exit 1 ;;
esac
