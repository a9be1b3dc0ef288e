// WebCAD client helpers: server requests, colours, DOM elements and 4x4 view matrices.
// A view matrix maps a CAD point to canvas pixels as a row vector: [px, py] = [x, y, z, 1] x M.
var cad = cad || {};

// Tells the user about a failed request.
cad.showError = function (text)
{
    window.alert(text);
};

// GET url?name=value&..., hands the parsed JSON answer to ok; on failure shows the server's Message[].
cad.request = function (url, params, ok, fail)
{
    var xhr = new XMLHttpRequest(), q = [], k;
    for (k in params)
        if (params[k] !== undefined && params[k] !== null)
            q.push(encodeURIComponent(k) + '=' + encodeURIComponent(params[k]));
    q = q.join('&');
    xhr.open('GET', q ? url + (url.indexOf('?') < 0 ? '?' : '&') + q : url);
    xhr.timeout = cad.timeout || 0;
    xhr.onload = function ()
    {
        var r;
        try { r = JSON.parse(xhr.responseText); } catch (e) { r = xhr.responseText; }
        if (xhr.status === 200)
            return ok && ok(r);
        cad.showError(url + ': ' + (r && r.Message ? r.Message.join('\n') : 'HTTP ' + xhr.status));
        if (fail) fail(r);
    };
    xhr.onerror = xhr.ontimeout = function (e)
    {
        cad.showError(url + ': ' + (e.type === 'timeout' ? 'no answer in time' : 'request failed'));
        if (fail) fail();
    };
    xhr.send(null);
};

// CSS colour "rgb(r, g, b[, a])" -> "#rrggbb"; dflt when it can't be read or is fully transparent.
cad.htmlColor = function (css, dflt)
{
    var n = (css || '').match(/[\d.]+/g);
    if (!n || n.length < 3 || n[3] === '0')
        return dflt;
    return '#' + n.slice(0, 3).map(function (v) { return (256 + Math.round(+v)).toString(16).slice(1); }).join('');
};

// Appends a new element (a button of type "button", so a surrounding form is not sent) with text and click handler.
cad.element = function (parent, tag, text, click)
{
    var e = document.createElement(tag);
    if (tag === 'button')
        e.type = 'button';
    if (text)
        e.appendChild(document.createTextNode(text));
    if (click)
        e.onclick = click;
    parent.appendChild(e);
    return e;
};

cad.identity = function ()
{
    return [[1, 0, 0, 0], [0, 1, 0, 0], [0, 0, 1, 0], [0, 0, 0, 1]];
};

cad.multiply = function (a, b)
{
    var r = [], i, j, k;
    for (i = 0; i < 4; i++)
        for (r[i] = [], j = 0; j < 4; j++)
            for (r[i][j] = 0, k = 0; k < 4; k++)
                r[i][j] += a[i][k] * b[k][j];
    return r;
};

// m followed by a shift of the picture by dx, dy pixels.
cad.translate = function (m, dx, dy)
{
    var t = cad.identity();
    t[3][0] = dx;
    t[3][1] = dy;
    return cad.multiply(m, t);
};

// m followed by a zoom of the picture by k about pixel x, y.
cad.scaleAt = function (m, k, x, y)
{
    var s = cad.identity();
    s[0][0] = s[1][1] = s[2][2] = k;
    s[3][0] = x * (1 - k);
    s[3][1] = y * (1 - k);
    return cad.multiply(m, s);
};

// Matrix as the server reads it: its numbers row by row, comma-separated.
cad.matrixText = function (m)
{
    return [].concat.apply([], m).join(',');
};
