// cad.Face: the panel after the viewer's canvas: Fit, Print, Merge, the layouts, the layers and the click info.
// The print and merge dialogs (Forms/PrintDialog.html, MergeDialog.html) are used from the page when it holds them
// (CADControl.GetDialogCode), otherwise loaded from the URLs in the client options printDialog / mergeDialog
// (CADControl.GetForm).
var cad = cad || {};

cad.Face = function (client)
{
    var self = this, c = client.canvas, p = this.panel = document.createElement('div'), bar;
    function head(text) { cad.element(p, 'div', text).style.cssText = 'font-weight:bold;margin-top:6px'; }
    this.client = client;
    p.style.cssText = 'display:inline-block;vertical-align:top;margin-left:8px;font:13px sans-serif;max-width:280px';
    c.parentNode.insertBefore(p, c.nextSibling);
    bar = cad.element(p, 'div');
    cad.element(bar, 'button', 'Fit', function () { client.fit(); });
    cad.element(bar, 'button', 'Print', function () { self.dialog('Print'); });
    cad.element(bar, 'button', 'Merge', function () { self.dialog('Merge'); });
    this.box = cad.element(p, 'div');
    head('Layouts');
    this.layouts = cad.element(p, 'select');
    this.layouts.onchange = function () { client.setLayout(+this.value); };
    head('Layers');
    this.layers = cad.element(p, 'div');
    head('Info');
    this.info = cad.element(p, 'div');
    client.ask('layouts', {}, function (list)
    {
        list.forEach(function (l, i) { cad.element(self.layouts, 'option', l.Name).value = i; });
        self.layouts.value = client.layout;
    });
    this.loadLayers();
};

cad.Face.prototype = {
    loadLayers: function ()
    {
        var self = this;
        this.client.ask('layers', {}, function (list)
        {
            self.layers.innerHTML = '';
            list.forEach(function (l)
            {
                var row = cad.element(self.layers, 'label'), box = cad.element(row, 'input');
                row.style.display = 'block';
                box.type = 'checkbox';
                box.checked = l.Visible;
                box.onchange = function () { self.client.setLayerVisible(l.Handle, box.checked); };
                row.appendChild(document.createTextNode(' ' + l.Name));
            });
        });
    },

    // Lists [{Key, Value}] in the info area.
    showInfo: function (list)
    {
        var self = this;
        this.info.innerHTML = '';
        (list || []).forEach(function (kv)
        {
            var v = kv.Value;
            cad.element(self.info, 'div', kv.Key + ': ' + (v !== null && typeof v === 'object' ? JSON.stringify(v) : v));
        });
        if (!this.info.firstChild)
            cad.element(this.info, 'div', 'Nothing here');
    },

    // Shows dialog cad<name>Dlg and wires its buttons (Cancel, and the rest in on<name>).
    dialog: function (name)
    {
        var self = this, id = 'cad' + name + 'Dlg', d = document.getElementById(id),
            url = this.client.options[name.toLowerCase() + 'Dialog'];
        if (!d)
        {
            if (!url)
                return cad.showError('The page gives no ' + name + ' dialog.');
            return cad.request(url, {}, function (html)
            {
                self.box.insertAdjacentHTML('beforeend', html);
                if (document.getElementById(id))
                    self.dialog(name);
            });
        }
        function field(n) { return document.getElementById(id + n); }
        field('Cancel').onclick = function () { d.style.display = 'none'; };
        d.style.display = '';
        this['on' + name](d, field);
    },

    onPrint: function (d, field)
    {
        var client = this.client;
        field('Pdf').onclick = function ()
        {
            client.ask('saveaspdf', { pgWidth: field('Width').value, pgHeight: field('Height').value,
                margin: field('Margin').value, mode: field('BW').checked ? 1 : 0, ext_opts: '' }, function (url)
            {
                d.style.display = 'none';
                window.open(url, '_blank');
            });
        };
    },

    onMerge: function (d, field)
    {
        var self = this, client = this.client, files = field('File');
        client.ask('sources', {}, function (list)
        {
            files.innerHTML = '';
            list.forEach(function (f) { cad.element(files, 'option', f).value = f; });
        });
        field('Merge').onclick = function ()
        {
            var s = field('Scale').value;
            client.ask('mergeaction', { file: files.value, name: files.value, x: field('X').value, y: field('Y').value,
                z: field('Z').value, sx: s, sy: s, sz: s, rotation: field('Rotation').value, color: field('Color').value }, function (r)
            {
                d.style.display = 'none';
                self.showInfo([{ Key: 'Merge', Value: r }]);
                self.loadLayers();
                client.refresh();
            });
        };
    }
};
