// Asks for the export password, then decrypts each secret of the page in the browser: base64 of a
// 16-byte salt, a 16-byte IV and the AES-CBC cipher text, its key derived by PBKDF2 (SHA-256, 10000 rounds).
(function () {
    var items = document.querySelectorAll('.encrypted');

    if (!items.length || !window.crypto || !window.crypto.subtle) {
        return;
    }

    function decrypt(cipher, password) {
        var data = Uint8Array.from(atob(cipher), function (c) { return c.charCodeAt(0); });

        return crypto.subtle.importKey('raw', new TextEncoder().encode(password), 'PBKDF2', false, ['deriveKey'])
            .then(function (material) {
                return crypto.subtle.deriveKey({ name: 'PBKDF2', salt: data.slice(0, 16), iterations: 10000, hash: 'SHA-256' }, material, { name: 'AES-CBC', length: 256 }, false, ['decrypt']);
            })
            .then(function (key) { return crypto.subtle.decrypt({ name: 'AES-CBC', iv: data.slice(16, 32) }, key, data.slice(32)); })
            .then(function (plain) { return new TextDecoder().decode(plain); });
    }

    var dialog = document.createElement('div');
    dialog.className = 'password-dialog';
    dialog.innerHTML = '<form><div class="warning--title">%EnterPassword%</div><label>%PleaseEnterThePassword%<input type="password" /></label>'
        + '<div class="password-error"></div><button type="submit">%OK%</button> <button type="button">%Cancel%</button></form>';
    document.body.appendChild(dialog);

    var input = dialog.querySelector('input');
    var error = dialog.querySelector('.password-error');

    dialog.querySelector('button[type=button]').onclick = function () { dialog.remove(); };
    dialog.querySelector('form').onsubmit = function (e) {
        e.preventDefault();
        Promise.all(Array.prototype.map.call(items, function (item) { return decrypt(item.getAttribute('data-cipher'), input.value); }))
            .then(function (values) {
                values.forEach(function (value, i) { items[i].textContent = value; });
                dialog.remove();
            }, function () { error.textContent = '%InvalidDecryptionKey%'; });
    };
    input.focus();
})();
