// JS helpers the pages call through IJSRuntime
window.triggerFileDownload = async (fileName, url) => {
    const anchor = document.createElement('a');
    // a browser saves a link of another origin (blob storage) only once it is fetched into this page
    const target = new URL(url, location.href);
    anchor.href = target.protocol.startsWith('http') && target.origin !== location.origin ? URL.createObjectURL(await (await fetch(url)).blob()) : url;
    anchor.download = fileName ?? '';
    anchor.target = '_blank';
    anchor.click();
    anchor.remove();
};

window.downloadFileFromStream = async (fileName, contentStreamReference) => {
    const arrayBuffer = await contentStreamReference.arrayBuffer();
    const url = URL.createObjectURL(new Blob([arrayBuffer]));
    window.triggerFileDownload(fileName, url);
    URL.revokeObjectURL(url);
};

window.DownloadFileBase64 = (contentType, base64, fileName) => {
    window.triggerFileDownload(fileName, `data:${contentType};base64,${base64}`);
};

window.ToTop = () => window.scrollTo(0, 0);
