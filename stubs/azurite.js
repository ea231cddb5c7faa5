// Azure Blob Storage stand-in: runs Azurite (the emulator from npm, see package.json) on its default blob
// port 10000 and gives its account the CORS rule the browser needs for its direct SAS uploads.
// Not the real service: see ../README.md, "Stand-ins".
// AZURITE_CORS_ORIGINS: the app origins allowed (comma-separated; default http://localhost:5000).
// AZURITE_LOCATION: where Azurite keeps its data (default stubs/azurite-data); "memory" keeps nothing.
const { spawn } = require("child_process");
const crypto = require("crypto");
const path = require("path");

const account = "devstoreaccount1";
const key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
const origins = process.env.AZURITE_CORS_ORIGINS || "http://localhost:5000";
const location = process.env.AZURITE_LOCATION || path.join(__dirname, "azurite-data");
const storage = location === "memory" ? ["--inMemoryPersistence"] : ["--location", location];

const azurite = spawn(process.execPath, [require.resolve("azurite/dist/src/blob/main.js"), "--blobHost", "127.0.0.1", "--blobPort", "10000", "--skipApiVersionCheck", ...storage], { stdio: "inherit" });
azurite.on("exit", code => process.exit(code ?? 1));
for (const signal of ["SIGINT", "SIGTERM"]) {
    process.on(signal, () => azurite.kill(signal));
}

// Set Blob Service Properties, signed with the emulator account's well-known Shared Key
async function allowOrigins() {
    const body = `<?xml version="1.0" encoding="utf-8"?><StorageServiceProperties><Cors><CorsRule><AllowedOrigins>${origins}</AllowedOrigins>`
        + "<AllowedMethods>GET,HEAD,PUT,POST,DELETE,OPTIONS</AllowedMethods><AllowedHeaders>*</AllowedHeaders>"
        + "<ExposedHeaders>*</ExposedHeaders><MaxAgeInSeconds>3600</MaxAgeInSeconds></CorsRule></Cors></StorageServiceProperties>";
    const headers = { "x-ms-date": new Date().toUTCString(), "x-ms-version": "2021-08-06", "Content-Type": "application/xml", "Content-Length": `${Buffer.byteLength(body)}` };
    const toSign = ["PUT", "", "", headers["Content-Length"], "", headers["Content-Type"], "", "", "", "", "", "",
        `x-ms-date:${headers["x-ms-date"]}`, `x-ms-version:${headers["x-ms-version"]}`,
        `/${account}/${account}/\ncomp:properties\nrestype:service`].join("\n");
    const signature = crypto.createHmac("sha256", Buffer.from(key, "base64")).update(toSign, "utf8").digest("base64");
    const response = await fetch(`http://127.0.0.1:10000/${account}/?restype=service&comp=properties`,
        { method: "PUT", headers: { ...headers, Authorization: `SharedKey ${account}:${signature}` }, body });
    if (!response.ok) {
        throw new Error(`setting CORS failed: ${response.status} ${await response.text()}`);
    }
}

(async () => {
    for (let i = 0; ; i++) {
        try {
            await allowOrigins();
            console.log(`Azurite blob storage on http://127.0.0.1:10000/${account}, CORS for ${origins}`);
            return;
        } catch (e) {
            if (i >= 60) {
                console.error(e.message);
                azurite.kill();
                return;
            }
            await new Promise(resolve => setTimeout(resolve, 500));
        }
    }
})();
