// cad.Client: the drawing view on a canvas over the WebCAD commands (<service>/<command>?id=...).
// Drag pans, the wheel zooms about the mouse, a double click fits, a click lists the entity under the mouse.
var cad = cad || {};

// Request timeout (ms); the page's start-up script (CADControl) sets it.
cad.timeout = cad.timeout || 60000;

cad.Client = function (canvas, drawingId, service, layout, options)
{
    var self = this;
    canvas.cad = this;
    this.canvas = canvas;
    this.id = drawingId;
    this.service = service;
    this.layout = layout;
    this.options = options || {};
    this.matrix = cad.identity();
    this.pix = [1, 0, 0]; // scale and shift of the picture made on the client since the start (for the preview)
    canvas.width = canvas.clientWidth;
    canvas.height = canvas.clientHeight;
    canvas.addEventListener('mousedown', function (e)
    {
        if (e.button === 0)
        {
            self.down = self.pos(e);
            self.moved = false;
            e.preventDefault();
        }
    });
    document.addEventListener('mousemove', function (e) { if (self.down) self.drag(self.pos(e)); });
    document.addEventListener('mouseup', function (e) { if (self.down) self.up(self.pos(e)); });
    canvas.addEventListener('dblclick', function () { self.fit(); });
    canvas.addEventListener('wheel', function (e)
    {
        var p = self.pos(e);
        e.preventDefault();
        self.transform(e.deltaY < 0 ? 1.25 : 0.8, p.x, p.y, 0, 0);
        clearTimeout(self.timer);
        self.timer = setTimeout(function () { self.store(); }, 400);
    });
    this.ask('initdrawing', { w: canvas.width, h: canvas.height,
        matrix: this.options.saveMatrix && cad.matrixText(this.options.saveMatrix) }, function (r)
    {
        self.layout = r.layout;
        self.show(r.matrix);
    });
};

cad.Client.prototype = {
    // Sends a command about this drawing.
    ask: function (command, params, ok, fail)
    {
        params.id = this.id;
        cad.request(this.service + '/' + command, params, ok, fail);
    },

    // Canvas pixel under the mouse.
    pos: function (e)
    {
        var r = this.canvas.getBoundingClientRect();
        return { x: e.clientX - r.left - this.canvas.clientLeft, y: e.clientY - r.top - this.canvas.clientTop };
    },

    // Takes a view matrix from the server and draws it.
    show: function (matrix)
    {
        this.matrix = matrix;
        this.img = null;
        this.gen = (this.gen || 0) + 1; // pictures asked for before are not painted
        this.refresh();
    },

    // Draws the drawing with the current matrix; one image request at a time, the latest view wins.
    refresh: function ()
    {
        var self = this, c = this.canvas, st = window.getComputedStyle(c), pix = this.pix.slice(), gen = this.gen;
        if (this.busy)
            return (this.again = true);
        this.busy = true;
        this.again = false;
        function done()
        {
            self.busy = false;
            if (self.again)
                self.refresh();
        }
        this.ask('image', { w: c.width, h: c.height, matrix: cad.matrixText(this.matrix),
            fc: cad.htmlColor(st.color, '#000000'), bc: cad.htmlColor(st.backgroundColor, '#ffffff'), mode: 0 }, function (url)
        {
            var img = new Image();
            img.onload = function ()
            {
                if (gen === self.gen)
                {
                    self.img = img;
                    self.imgPix = pix;
                    self.paint();
                }
                done();
            };
            img.onerror = done;
            img.src = url;
        }, done);
    },

    // Paints the last picture, moved and scaled as the view was changed since it was asked for.
    paint: function ()
    {
        var g = this.canvas.getContext('2d'), p = this.pix, q = this.imgPix, s;
        if (!this.img)
            return;
        s = p[0] / q[0];
        g.setTransform(1, 0, 0, 1, 0, 0);
        g.clearRect(0, 0, this.canvas.width, this.canvas.height);
        g.setTransform(s, 0, 0, s, p[1] - s * q[1], p[2] - s * q[2]);
        g.drawImage(this.img, 0, 0);
        g.setTransform(1, 0, 0, 1, 0, 0);
    },

    // Changes the view on the client: picture pixels scaled by k about x, y, then moved by dx, dy.
    transform: function (k, x, y, dx, dy)
    {
        var p = this.pix;
        this.matrix = cad.translate(cad.scaleAt(this.matrix, k, x, y), dx, dy);
        this.pix = [p[0] * k, (p[1] - x) * k + x + dx, (p[2] - y) * k + y + dy];
        this.paint();
        this.refresh();
    },

    drag: function (p)
    {
        var d = this.down;
        if (!this.moved && Math.abs(p.x - d.x) + Math.abs(p.y - d.y) < 4)
            return;
        this.moved = true;
        this.down = p;
        this.transform(1, 0, 0, p.x - d.x, p.y - d.y);
    },

    up: function (p)
    {
        this.down = null;
        if (this.moved)
            this.store();
        else
            this.info(p);
    },

    // Keeps the client's view on the server (for info, export and the next page load).
    store: function ()
    {
        this.ask('setdrawingmatrix', { matrix: cad.matrixText(this.matrix) });
    },

    // Lists the entity under canvas pixel p in the face.
    info: function (p)
    {
        var self = this;
        this.ask('info', { x: p.x, y: p.y, unselect: false }, function (r)
        {
            if (self.face)
                self.face.showInfo(r);
        });
    },

    fit: function ()
    {
        var self = this;
        this.ask('fittowindow', {}, function (m) { self.show(m); });
    },

    setLayout: function (index)
    {
        var self = this;
        this.ask('layout', { index: index }, function (m)
        {
            self.layout = index;
            self.show(m);
        });
    },

    setLayerVisible: function (handle, visible)
    {
        var self = this;
        this.ask('layer', { handle: handle, visible: !!visible }, function () { self.refresh(); });
    }
};
