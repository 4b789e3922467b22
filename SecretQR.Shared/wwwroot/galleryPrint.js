// Prints the Gallery's codes on one sheet: Gallery.PrintGallery passes items of
// { name, svg, group, date, isEncrypted } and the localised title and labels.
window.galleryPrint = {
    printItems: function (items, title, encryptedLabel, plainLabel) {
        const escape = text => String(text ?? "").replace(/[&<>"]/g,
            c => ({ "&": "&amp;", "<": "&lt;", ">": "&gt;", "\"": "&quot;" })[c]);
        const cards = items.map(item => `
            <div class="card">
                <div class="qr">${item.svg}</div>
                <div class="name">${escape(item.name)}</div>
                <div class="meta">${item.isEncrypted ? escape(encryptedLabel) : escape(plainLabel)}
                    ${item.group ? " | " + escape(item.group) : ""} | ${escape(item.date)}</div>
            </div>`).join("");

        const frame = document.createElement("iframe");
        frame.style.position = "fixed";
        frame.style.width = "0";
        frame.style.height = "0";
        frame.style.border = "0";
        document.body.appendChild(frame);

        const doc = frame.contentWindow.document;
        doc.open();
        doc.write(`<!DOCTYPE html><html><head><meta charset="utf-8"><title>${escape(title)}</title>
            <style>
                body { font-family: sans-serif; margin: 1cm; }
                h1 { font-size: 16pt; }
                .grid { display: flex; flex-wrap: wrap; gap: 0.5cm; }
                .card { width: 5.5cm; border: 1px solid #ccc; padding: 0.3cm; text-align: center; page-break-inside: avoid; }
                .qr svg { width: 4.5cm; height: 4.5cm; }
                .name { font-weight: bold; margin-top: 0.2cm; word-break: break-all; }
                .meta { font-size: 8pt; color: #555; }
            </style></head>
            <body><h1>${escape(title)}</h1><div class="grid">${cards}</div></body></html>`);
        doc.close();

        frame.contentWindow.focus();
        frame.contentWindow.print();
        setTimeout(() => frame.remove(), 1000);
    }
};
